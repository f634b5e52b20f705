// Stand-in for the FMOD core API (FMOD): handles, results and structs; nothing is heard.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
	/// <summary>
	/// Only five of FMOD's result codes; the errors are numbered 1 to 4 here, unlike their values
	/// in FMOD.
	/// </summary>
	public enum RESULT
	{
		OK,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_EVENT_NOTFOUND
	}

	[Flags]
	public enum MODE : uint
	{
		LOOP_NORMAL = 0x00000002,
		CREATECOMPRESSEDSAMPLE = 0x00000200,
		NONBLOCKING = 0x00010000
	}

	[Serializable]
	public struct GUID : IEquatable<GUID>
	{
		public int Data1;
		public int Data2;
		public int Data3;
		public int Data4;

		public GUID(Guid guid)
		{
			byte[] bytes = guid.ToByteArray();
			Data1 = BitConverter.ToInt32(bytes, 0);
			Data2 = BitConverter.ToInt32(bytes, 4);
			Data3 = BitConverter.ToInt32(bytes, 8);
			Data4 = BitConverter.ToInt32(bytes, 12);
		}

		public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

		public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;

		public override bool Equals(object obj) => obj is GUID other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);

		public override string ToString()
		{
			byte[] bytes = new byte[16];
			BitConverter.GetBytes(Data1).CopyTo(bytes, 0);
			BitConverter.GetBytes(Data2).CopyTo(bytes, 4);
			BitConverter.GetBytes(Data3).CopyTo(bytes, 8);
			BitConverter.GetBytes(Data4).CopyTo(bytes, 12);
			return "{" + new Guid(bytes) + "}";
		}
	}

	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
		public VECTOR forward;
		public VECTOR up;
	}

	/// <summary>A native string pointer as FMOD hands it out; reads as a managed string.</summary>
	public struct StringWrapper
	{
		private IntPtr nativeUtf8Ptr;

		public static implicit operator string(StringWrapper wrapper)
		{
			return wrapper.nativeUtf8Ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUTF8(wrapper.nativeUtf8Ptr);
		}

		public override string ToString() => this;
	}

	public struct CREATESOUNDEXINFO
	{
	}

	public struct DSP_METERING_INFO
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public float[] peaklevel;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public float[] rmslevel;
	}

	/// <summary>A DSP unit of an event's channel group: metering reads silence.</summary>
	public struct DSP
	{
		public IntPtr handle;

		public DSP(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
		{
			return handle == IntPtr.Zero ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		/// <summary>
		/// The levels always come back as zeros, whereas FMOD reports the DSP's measured peak and
		/// RMS levels.
		/// </summary>
		public RESULT getMeteringInfo(IntPtr zero, out DSP_METERING_INFO outputInfo)
		{
			outputInfo = new DSP_METERING_INFO { peaklevel = new float[32], rmslevel = new float[32] };
			return handle == IntPtr.Zero ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}
	}

	/// <summary>An event's channel group: one silent DSP at index 0.</summary>
	public struct ChannelGroup
	{
		public IntPtr handle;

		public ChannelGroup(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT getDSP(int index, out DSP dsp)
		{
			dsp = handle == IntPtr.Zero || index != 0 ? new DSP(IntPtr.Zero) : new DSP(handle);
			return dsp.handle == IntPtr.Zero ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
		}
	}

	public struct Sound
	{
		public IntPtr handle;

		public Sound(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT release()
		{
			handle = IntPtr.Zero;
			return RESULT.OK;
		}
	}

	/// <summary>The core system: it holds no sound files, so creating a sound finds nothing.</summary>
	public struct System
	{
		public IntPtr handle;

		/// <summary>
		/// Both overloads ignore their arguments and fail with a null sound, whereas FMOD creates
		/// the sound from a file or from memory.
		/// </summary>
		public RESULT createSound(string name, MODE mode, out Sound sound)
		{
			sound = new Sound(IntPtr.Zero);
			return RESULT.ERR_FILE_NOTFOUND;
		}

		public RESULT createSound(IntPtr nameOrData, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
		{
			sound = new Sound(IntPtr.Zero);
			return RESULT.ERR_FILE_NOTFOUND;
		}
	}
}
