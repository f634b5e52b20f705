/*
 * Owns the loaded preferences file and the events that spread changes. The static constructor
 * reads from disk. After the first scene loads, it subscribes to focus and Rewired controller
 * events, creates the persistent ExpensivePreferencesLoader and fires a full update. FireUpdate
 * raises PreferencesUpdated and then LatePreferencesUpdated. Cheap reactions (focus mute, glyphs,
 * control maps) happen here, and costly ones go through EstablishExpensivePreferences.
 * PreferencesData groups the six preference sections, and Validate fills in any section that is
 * missing.
 */
using System;
using JetBrains.Annotations;
using LMirman.RewiredGlyphs;
using LMirman.Utilities;
using LMirman.VespaIO;
using Newtonsoft.Json;
using Rewired;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class Preferences
	{
		[PublicAPI]
		public enum InitializationStage
		{
			ApplicationNotRunning,
			BeforeSplashScreen,
			SceneLoaded
		}

		/// <summary>
		/// Stored encrypted under the name "preferences".
		/// </summary>
		private static readonly GameFile<PreferencesData> PreferencesFile = new("preferences", Encryption.DefaultEncryptor);

		public static PreferencesData Current => PreferencesFile.Data;

		/// <summary>
		/// Both events start as empty delegates, so FireUpdate works before anything subscribes.
		/// </summary>
		public static event Action<PreferenceCategory> PreferencesUpdated = _ => { };
		public static event Action<PreferenceCategory> LatePreferencesUpdated = _ => { };

		static Preferences()
		{
			// Loads the first time the class is touched, unless the file already has valid data.
			if (PreferencesFile.ValidData == false)
			{
				LoadFromDisk();
			}
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		private static void InitializeAfterSceneLoad()
		{
			PreferencesUpdated += OnPreferencesUpdated;
			Application.focusChanged += ApplicationOnFocusChanged;

			Rewired.ReInput.InitializedEvent += LoadAllRemapsOnRewiredInitialize;
			Rewired.ReInput.ControllerConnectedEvent += ReloadMapOnControllerConnect;
			Rewired.ReInput.ControllerDisconnectedEvent += MarkGlyphsDirtyOnDisconnect;

			// Kept across scene loads, so batched preference application lasts the whole session.
			GameObject loaderObject = new GameObject("Expensive Preferences Loader");
			UnityEngine.Object.DontDestroyOnLoad(loaderObject);
			loaderObject.AddComponent<ExpensivePreferencesLoader>();

			// Starts the pause-reverb bus muted and its volume parameter at 0, and then the full
			// update below applies saved values.
			FMODUnity.RuntimeManager.GetBus("bus:/PauseReverb").setMute(true);
			FMODUnity.RuntimeManager.StudioSystem.setParameterByName("PauseReverbVolume", 0f);
			
			// Ensure the audio and other preferences are applied on boot
			FireUpdate(PreferenceCategory.Everything);
		}

		/// <summary>
		/// Reacts only to the flags present. One call can handle audio focus, glyphs, vibration and
		/// control maps together.
		/// </summary>
		private static void OnPreferencesUpdated(PreferenceCategory category)
		{
			if (category.HasFlag(PreferenceCategory.Audio))
			{
				Current.audio.SetApplicationFocus(Application.isFocused);
			}

			if (category.HasFlag(PreferenceCategory.Input))
			{
				InputGlyphs.SetGlyphPreferences(Current.input.hardwarePreference, Current.input.symbolPreference);
				Vibration.StopVibration();
			}

			if (category.HasFlag(PreferenceCategory.ControlMaps))
			{
				Current.inputMap.LoadAllMaps();
			}
		}

		/// <summary>
		/// Does nothing and logs an error if no data is loaded. Otherwise each flag applies its own
		/// section.
		/// </summary>
		public static void EstablishExpensivePreferences(PreferenceCategory category)
		{
			if (Current == null)
			{
				Debug.LogError("Tried loading preferences but there were no preferences available yet!");
				return;
			}

			if (category.HasFlag(PreferenceCategory.VideoScreen))
				Current.video.EstablishResolution();

			if (category.HasFlag(PreferenceCategory.VideoQuality))
				Current.video.EstablishQuality();

			if (category.HasFlag(PreferenceCategory.Audio))
				Current.audio.LoadAllValues();
		}


		public static void LoadFromDisk()
		{
			try
			{
				bool hadData = PreferencesFile.ReadFile();
				// Missing or unreadable data resets to defaults, which also writes the file and
				// fires a full update.
				if (Current == null || hadData == false)
				{
					ResetToDefaults();
					return;
				}

				Current.Validate();
				FireUpdate(PreferenceCategory.Everything);
			}
			catch (Exception exception)
			{
				Debug.LogError(
					"A critical error occurred when trying to read preferences from disk!\nResetting to default settings to clear bad data.");
				Debug.LogException(exception);
				ResetToDefaults();
			}
		}

		public static void ResetToDefaults()
		{
			PreferencesFile.Data = new PreferencesData();
			PreferencesFile.ValidData = true;
			WriteToDisk();

			FireUpdate(PreferenceCategory.Everything);
		}

		/// <summary>
		/// Every write fires a full update, so ExpensivePreferencesLoader marks all categories
		/// dirty again.
		/// </summary>
		public static void WriteToDisk()
		{
			PreferencesFile.WriteFile();

			FireUpdate(PreferenceCategory.Everything);
		}

		/// <summary>
		/// Late subscribers run after every normal subscriber, so they see state already changed by
		/// the first pass.
		/// </summary>
		public static void FireUpdate(PreferenceCategory category)
		{
			PreferencesUpdated(category);
			LatePreferencesUpdated(category);
		}

		private static void ApplicationOnFocusChanged(bool isFocused)
		{
			Current.audio.SetApplicationFocus(isFocused);
		}

		private static void LoadAllRemapsOnRewiredInitialize() => Current.inputMap.LoadAllMaps();

		/// <summary>
		/// Reloads only the connected controller type's map, then marks glyphs dirty so they
		/// refresh.
		/// </summary>
		private static void ReloadMapOnControllerConnect(ControllerStatusChangedEventArgs eventArgs)
		{
			Current.inputMap.LoadMap(eventArgs.controllerType);
			InputGlyphs.MarkGlyphsDirty();
		}

		private static void MarkGlyphsDirtyOnDisconnect(ControllerStatusChangedEventArgs obj)
		{
			InputGlyphs.MarkGlyphsDirty();
		}
	}


	/// <summary>
	/// Each section is created with defaults. Deserialized data can still leave some null, and
	/// Validate replaces those.
	/// </summary>
	public class PreferencesData
	{
		public AudioPreferences audio = new AudioPreferences();
		public PlayerPreferences player = new PlayerPreferences();
		public VideoPreferences video = new VideoPreferences();
		public UserInputPreferences input = new UserInputPreferences();
		public UserInputMapPreferences inputMap = new UserInputMapPreferences();
		public AccessibilityPreferences accessibility = new AccessibilityPreferences();
		

		public void Validate()
		{
			if (audio == null)
				audio = new AudioPreferences();

			if (player == null)
				player = new PlayerPreferences();

			if (video == null)
				video = new VideoPreferences();

			if (input == null)
				input = new UserInputPreferences();

			if (inputMap == null)
				inputMap = new UserInputMapPreferences();

			if (accessibility == null)
				accessibility = new AccessibilityPreferences();
		}
	}
}
