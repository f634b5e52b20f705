// Stand-in for the FMOD Studio API (FMOD): event instances, descriptions, buses and parameters keep their state; nothing is heard.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE
	}

	/// <summary>
	/// Without FMOD's SUSTAINING and STOPPING states, STOPPED and STARTING have different numbers
	/// here than in FMOD.
	/// </summary>
	public enum PLAYBACK_STATE
	{
		PLAYING,
		STOPPED,
		STARTING
	}

	/// <summary>
	/// FMOD also has UNLOADING and LOADING, so these values have different numbers here.
	/// </summary>
	public enum LOADING_STATE
	{
		UNLOADED,
		LOADED,
		ERROR
	}

	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		DESTROYED = 0x00000002,
		CREATE_PROGRAMMER_SOUND = 0x00000080,
		DESTROY_PROGRAMMER_SOUND = 0x00000100,
		TIMELINE_MARKER = 0x00000800,
		TIMELINE_BEAT = 0x00001000,
		ALL = 0xFFFFFFFF
	}

	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

	public struct PARAMETER_ID : IEquatable<PARAMETER_ID>
	{
		public uint data1;
		public uint data2;

		public bool Equals(PARAMETER_ID other) => data1 == other.data1 && data2 == other.data2;

		public override bool Equals(object obj) => obj is PARAMETER_ID other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(data1, data2);
	}

	public struct PARAMETER_DESCRIPTION
	{
		public StringWrapper name;
		public PARAMETER_ID id;
		public float maximum;
		public float defaultvalue;
	}

	public struct SOUND_INFO
	{
		public IntPtr name_or_data;
		public MODE mode;
		public CREATESOUNDEXINFO exinfo;
		public int subsoundindex;
	}

	public struct PROGRAMMER_SOUND_PROPERTIES
	{
		public StringWrapper name;
		public IntPtr sound;
		public int subsoundIndex;
	}

	public struct TIMELINE_MARKER_PROPERTIES
	{
		public StringWrapper name;
	}

	public struct TIMELINE_BEAT_PROPERTIES
	{
		public int bar;
		public int beat;
		public float tempo;
		public int timesignatureupper;
		public int timesignaturelower;
	}

	/// <summary>Where the stand-in keeps every instance, description, bus and global parameter.</summary>
	internal static class StudioState
	{
		internal class Instance
		{
			public string path;
			public bool started;
			public bool paused;
			public bool released;
			public float volume = 1f;
			public float pitch = 1f;
			public int timelinePosition;
			public ATTRIBUTES_3D attributes;
			public IntPtr userData;
			public EVENT_CALLBACK callback;
			public EVENT_CALLBACK_TYPE callbackMask;
			public readonly Dictionary<string, float> parameters = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		}

		internal class BusState
		{
			public string path;
			public bool paused;
			public bool mute;
			public float volume = 1f;
		}

		/// <summary>Applies the change to an instance's or bus's state: OK, or ERR_INVALID_HANDLE when there is none.</summary>
		internal static RESULT Change<TState>(TState state, Action<TState> change) where TState : class
		{
			if (state == null) return RESULT.ERR_INVALID_HANDLE;
			change(state);
			return RESULT.OK;
		}

		/// <summary>Reads a value from an instance's or bus's state (default, with ERR_INVALID_HANDLE, when there is none).</summary>
		internal static RESULT Read<TState, T>(TState state, out T value, Func<TState, T> read) where TState : class
		{
			value = state == null ? default : read(state);
			return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		private static long nextHandle = 1;
		internal static readonly Dictionary<IntPtr, Instance> Instances = new Dictionary<IntPtr, Instance>();
		internal static readonly Dictionary<string, IntPtr> DescriptionsByPath = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
		internal static readonly Dictionary<IntPtr, string> DescriptionPaths = new Dictionary<IntPtr, string>();
		internal static readonly Dictionary<IntPtr, LOADING_STATE> SampleStates = new Dictionary<IntPtr, LOADING_STATE>();
		internal static readonly Dictionary<string, IntPtr> BusesByPath = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
		internal static readonly Dictionary<IntPtr, BusState> Buses = new Dictionary<IntPtr, BusState>();
		internal static readonly Dictionary<string, PARAMETER_ID> GlobalParameterIds = new Dictionary<string, PARAMETER_ID>(StringComparer.OrdinalIgnoreCase);
		internal static readonly Dictionary<PARAMETER_ID, float> GlobalParameters = new Dictionary<PARAMETER_ID, float>();

		internal static IntPtr NewHandle()
		{
			return new IntPtr(nextHandle++);
		}

		internal static EventDescription GetDescription(string path)
		{
			if (!DescriptionsByPath.TryGetValue(path, out IntPtr handle))
			{
				handle = NewHandle();
				DescriptionsByPath.Add(path, handle);
				DescriptionPaths.Add(handle, path);
				SampleStates.Add(handle, LOADING_STATE.UNLOADED);
			}
			return new EventDescription(handle);
		}

		internal static PARAMETER_ID GetGlobalParameterId(string name)
		{
			string key = name.StartsWith("parameter:/", StringComparison.OrdinalIgnoreCase) ? name.Substring("parameter:/".Length) : name;
			if (!GlobalParameterIds.TryGetValue(key, out PARAMETER_ID id))
			{
				id = new PARAMETER_ID { data1 = (uint)GlobalParameterIds.Count + 1, data2 = 0x5354414E };
				GlobalParameterIds.Add(key, id);
			}
			return id;
		}

		internal static readonly Dictionary<PARAMETER_ID, string> LocalParameterNames = new Dictionary<PARAMETER_ID, string>();

		/// <summary>Per event path, the parameters its instances have been given, in the order first given.</summary>
		internal static readonly Dictionary<string, List<PARAMETER_ID>> EventParameters = new Dictionary<string, List<PARAMETER_ID>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Makes a parameter known to the event's description, with an id of its own, the first time an instance is given it.</summary>
		internal static void NoteParameter(string path, string name)
		{
			if (!EventParameters.TryGetValue(path, out List<PARAMETER_ID> ids))
			{
				EventParameters.Add(path, ids = new List<PARAMETER_ID>());
			}
			if (!ids.Exists(id => string.Equals(LocalParameterNames[id], name, StringComparison.OrdinalIgnoreCase)))
			{
				PARAMETER_ID id = new PARAMETER_ID { data1 = (uint)LocalParameterNames.Count + 1, data2 = 0x4C4F43 };
				LocalParameterNames.Add(id, name);
				ids.Add(id);
			}
		}

		/// <summary>A released instance that is not playing is destroyed, raising its DESTROYED callback.</summary>
		internal static void DestroyIfDone(IntPtr handle)
		{
			if (!Instances.TryGetValue(handle, out Instance instance) || !instance.released || instance.started)
			{
				return;
			}
			if (instance.callback != null && (instance.callbackMask & EVENT_CALLBACK_TYPE.DESTROYED) != 0)
			{
				instance.callback(EVENT_CALLBACK_TYPE.DESTROYED, handle, IntPtr.Zero);
			}
			Instances.Remove(handle);
		}
	}

	/// <summary>A playing sound: it plays from start() to stop(); a released one is gone once stopped.</summary>
	public struct EventInstance
	{
		public IntPtr handle;

		public EventInstance(IntPtr ptr)
		{
			handle = ptr;
		}

		private StudioState.Instance State => StudioState.Instances.TryGetValue(handle, out StudioState.Instance instance) ? instance : null;

		public bool isValid() => State != null;

		public void clearHandle() => handle = IntPtr.Zero;

		/// <summary>
		/// An instance plays here until stop(), and its timeline position stays wherever it was
		/// last set, whereas FMOD advances the position and ends a non-looping event by itself.
		/// </summary>
		public RESULT start() => StudioState.Change(State, s => { s.started = true; s.timelinePosition = 0; });

		/// <summary>
		/// The mode is ignored: the instance stops at once, without the STOPPING state or fade-out
		/// that FMOD's ALLOWFADEOUT gives.
		/// </summary>
		public RESULT stop(STOP_MODE mode)
		{
			StudioState.Instance state = State;
			if (state == null) return RESULT.ERR_INVALID_HANDLE;
			state.started = false;
			StudioState.DestroyIfDone(handle);
			return RESULT.OK;
		}

		public RESULT release()
		{
			StudioState.Instance state = State;
			if (state == null) return RESULT.ERR_INVALID_HANDLE;
			state.released = true;
			StudioState.DestroyIfDone(handle);
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			StudioState.Instance instance = State;
			state = instance != null && instance.started ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
			return instance == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getDescription(out EventDescription description) => StudioState.Read(State, out description, s => StudioState.GetDescription(s.path));

		public RESULT setPaused(bool paused) => StudioState.Change(State, s => s.paused = paused);

		public RESULT getPaused(out bool paused) => StudioState.Read(State, out paused, s => s.paused);

		public RESULT setVolume(float volume) => StudioState.Change(State, s => s.volume = volume);

		public RESULT setPitch(float pitch) => StudioState.Change(State, s => s.pitch = pitch);

		/// <summary>
		/// Any name is accepted and ignoreseekspeed is ignored, whereas FMOD returns an error for a
		/// parameter the event does not have.
		/// </summary>
		public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => StudioState.Change(State, s =>
		{
			StudioState.NoteParameter(s.path, name);
			s.parameters[name] = value;
		});

		public RESULT getParameterByName(string name, out float value)
		{
			StudioState.Instance state = State;
			value = 0f;
			if (state == null) return RESULT.ERR_INVALID_HANDLE;
			return state.parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			StudioState.Instance state = State;
			if (state == null) return RESULT.ERR_INVALID_HANDLE;
			if (!StudioState.LocalParameterNames.TryGetValue(id, out string name)) return RESULT.ERR_INVALID_PARAM;
			state.parameters[name] = value;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => StudioState.Change(State, s => s.attributes = attributes);

		public RESULT setTimelinePosition(int position) => StudioState.Change(State, s => s.timelinePosition = position);

		public RESULT getTimelinePosition(out int position) => StudioState.Read(State, out position, s => s.timelinePosition);

		/// <summary>
		/// Only the DESTROYED callback is ever raised here; marker, beat and programmer-sound
		/// callbacks never come.
		/// </summary>
		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL) => StudioState.Change(State, s => { s.callback = callback; s.callbackMask = callbackmask; });

		public RESULT setUserData(IntPtr userdata) => StudioState.Change(State, s => s.userData = userdata);

		public RESULT getUserData(out IntPtr userdata) => StudioState.Read(State, out userdata, s => s.userData);

		public RESULT getChannelGroup(out ChannelGroup group)
		{
			StudioState.Instance state = State;
			group = new ChannelGroup(state != null && state.started ? handle : IntPtr.Zero);
			return group.handle == IntPtr.Zero ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}
	}

	/// <summary>An event as the banks describe it; the stand-in knows every path it is asked for and the parameters its instances have been given, each with initial value 0.</summary>
	public struct EventDescription
	{
		public IntPtr handle;

		public EventDescription(IntPtr ptr)
		{
			handle = ptr;
		}

		public bool isValid() => StudioState.DescriptionPaths.ContainsKey(handle);

		public RESULT getPath(out string path)
		{
			bool valid = StudioState.DescriptionPaths.TryGetValue(handle, out path);
			return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT createInstance(out EventInstance instance)
		{
			instance = default;
			if (!StudioState.DescriptionPaths.TryGetValue(handle, out string path)) return RESULT.ERR_INVALID_HANDLE;
			IntPtr instanceHandle = StudioState.NewHandle();
			StudioState.Instances.Add(instanceHandle, new StudioState.Instance { path = path });
			instance = new EventInstance(instanceHandle);
			return RESULT.OK;
		}

		/// <summary>
		/// Samples count as loaded at once, whereas FMOD loads them asynchronously and reports
		/// LOADING in between.
		/// </summary>
		public RESULT loadSampleData()
		{
			if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
			StudioState.SampleStates[handle] = LOADING_STATE.LOADED;
			return RESULT.OK;
		}

		public RESULT getSampleLoadingState(out LOADING_STATE state)
		{
			state = StudioState.SampleStates.TryGetValue(handle, out LOADING_STATE value) ? value : LOADING_STATE.ERROR;
			return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		private List<PARAMETER_ID> Parameters => getPath(out string path) == RESULT.OK && StudioState.EventParameters.TryGetValue(path, out List<PARAMETER_ID> ids) ? ids : new List<PARAMETER_ID>();

		public RESULT getParameterDescriptionCount(out int count)
		{
			count = Parameters.Count;
			return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT getParameterDescriptionByIndex(int index, out PARAMETER_DESCRIPTION parameter)
		{
			List<PARAMETER_ID> ids = Parameters;
			bool found = index >= 0 && index < ids.Count;
			// Only the id is filled in; the name is empty and the maximum and default value are
			// zero, unlike FMOD's descriptions.
			parameter = found ? new PARAMETER_DESCRIPTION { id = ids[index] } : default;
			return !isValid() ? RESULT.ERR_INVALID_HANDLE : found ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}
	}

	/// <summary>A mixer bus, kept per path. The stand-in routes every event through every bus.</summary>
	public struct Bus
	{
		public IntPtr handle;

		public Bus(IntPtr ptr)
		{
			handle = ptr;
		}

		private StudioState.BusState State => StudioState.Buses.TryGetValue(handle, out StudioState.BusState bus) ? bus : null;

		public RESULT setPaused(bool paused) => StudioState.Change(State, s => s.paused = paused);

		public RESULT getPaused(out bool paused) => StudioState.Read(State, out paused, s => s.paused);

		public RESULT setMute(bool mute) => StudioState.Change(State, s => s.mute = mute);

		public RESULT getMute(out bool mute) => StudioState.Read(State, out mute, s => s.mute);

		public RESULT setVolume(float volume) => StudioState.Change(State, s => s.volume = volume);

		public RESULT getVolume(out float volume) => StudioState.Read(State, out volume, s => s.volume);

		/// <summary>
		/// The mode is ignored, and every live instance is stopped, not only those routed through
		/// this bus.
		/// </summary>
		public RESULT stopAllEvents(STOP_MODE mode)
		{
			if (State == null) return RESULT.ERR_INVALID_HANDLE;
			foreach (IntPtr instance in new List<IntPtr>(StudioState.Instances.Keys))
			{
				if (StudioState.Instances.ContainsKey(instance))
				{
					new EventInstance(instance).stop(mode);
				}
			}
			return RESULT.OK;
		}
	}

	/// <summary>The Studio system: global parameters and lookups by path.</summary>
	public struct System
	{
		public IntPtr handle;

		public System(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT update() => RESULT.OK;

		public RESULT getEvent(string path, out EventDescription description)
		{
			description = StudioState.GetDescription(path);
			return RESULT.OK;
		}

		/// <summary>
		/// Any path gets a bus here, whereas FMOD returns an error for a bus that is not in the
		/// loaded banks.
		/// </summary>
		public RESULT getBus(string path, out Bus bus)
		{
			if (!StudioState.BusesByPath.TryGetValue(path, out IntPtr busHandle))
			{
				busHandle = StudioState.NewHandle();
				StudioState.BusesByPath.Add(path, busHandle);
				StudioState.Buses.Add(busHandle, new StudioState.BusState { path = path });
			}
			bus = new Bus(busHandle);
			return RESULT.OK;
		}

		/// <summary>
		/// Any name is taken as a global parameter with a maximum of 1, whereas FMOD fails for an
		/// unknown name.
		/// </summary>
		public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
		{
			parameter = new PARAMETER_DESCRIPTION { id = StudioState.GetGlobalParameterId(name), maximum = 1f };
			return RESULT.OK;
		}

		public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
		{
			StudioState.GlobalParameters[StudioState.GetGlobalParameterId(name)] = value;
			return RESULT.OK;
		}

		public RESULT getParameterByName(string name, out float value)
		{
			StudioState.GlobalParameters.TryGetValue(StudioState.GetGlobalParameterId(name), out value);
			return RESULT.OK;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			StudioState.GlobalParameters[id] = value;
			return RESULT.OK;
		}

		/// <summary>
		/// Fails for every key, whereas FMOD looks the key up in the loaded audio tables.
		/// </summary>
		public RESULT getSoundInfo(string key, out SOUND_INFO info)
		{
			info = default;
			return RESULT.ERR_EVENT_NOTFOUND;
		}
	}
}
