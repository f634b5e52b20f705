/*
 * Stores the player's volume levels and the mute-in-background flag, and pushes them into FMOD
 * Studio. Each preference category drives one or more buses and, except Master, a pause-reverb
 * send parameter. Bus handles and parameter IDs are resolved once, in static initializers, when
 * the class is first used. SetPrefValue clamps and stores a value, then LoadValue applies it.
 * Preferences calls LoadAllValues for audio refreshes and SetApplicationFocus on focus changes.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using LMirman.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObraNex.ENA4
{
	public class AudioPreferences
	{
		public enum PrefCategory
		{
			Master,
			Effects,
			Music,
			Voices
		}

		
		/// <summary>
		/// Has more entries than PrefCategory because a single player-facing category can drive
		/// several mixer buses.
		/// </summary>
		private enum BusCategory
		{
			Master,
			Effects,
			Music,
			Interface,
			Ambience,
			Voices
		}

		/// <summary>
		/// Volumes are linear 0–1 values. Master defaults lower (0.7) than the other three (0.8).
		/// </summary>
		[JsonProperty] private ClampedField<float> master = new(.7f, 0f, 1f);
		[JsonProperty] private ClampedField<float> effects = new(.8f, 0f, 1f);
		[JsonProperty] private ClampedField<float> music = new(.8f, 0f, 1f);
		[JsonProperty] private ClampedField<float> voices = new(.8f, 0f, 1f);
		[JsonProperty] private bool muteInBackground;

		[JsonIgnore] public bool MuteInBackground => muteInBackground;

		/// <summary>
		/// Stays default when the parameter name is not found, so later calls send their value to
		/// that default ID.
		/// </summary>
		private static readonly PARAMETER_ID ApplicationFocusParameterID;

		/// <summary>
		/// Built when the class is first touched, so the FMOD runtime must be reachable by then.
		/// </summary>
		private static readonly Dictionary<BusCategory, Bus> BusLookup =
			new()
			{
				{ BusCategory.Master, RuntimeManager.GetBus("bus:/") },
				{ BusCategory.Effects, RuntimeManager.GetBus("bus:/SFX") },
				{ BusCategory.Music, RuntimeManager.GetBus("bus:/Music") },
				{ BusCategory.Interface, RuntimeManager.GetBus("bus:/UI") },
				{ BusCategory.Ambience, RuntimeManager.GetBus("bus:/Ambience") },
				{ BusCategory.Voices, RuntimeManager.GetBus("bus:/Voicelines") }
			};

		/// <summary>
		/// Master has no entry, which is why LoadValue never looks one up for it. Lookups that fail
		/// store a default ID.
		/// </summary>
		private static readonly Dictionary<PrefCategory, PARAMETER_ID> PauseReverbParameterLookup =
			new()
			{
				{
					PrefCategory.Effects,
					RuntimeManager.StudioSystem.getParameterDescriptionByName("parameter:/PauseReverb_SFX_SendValue",
						out PARAMETER_DESCRIPTION sfxParameterDescription) == RESULT.OK
						? sfxParameterDescription.id
						: default
				},
				{
					PrefCategory.Music,
					RuntimeManager.StudioSystem.getParameterDescriptionByName("parameter:/PauseReverb_Music_SendValue",
						out PARAMETER_DESCRIPTION musicParameterDescription) == RESULT.OK
						? musicParameterDescription.id
						: default
				},
				{
					PrefCategory.Voices,
					RuntimeManager.StudioSystem.getParameterDescriptionByName(
							"parameter:/PauseReverb_Voiceline_SendValue",
							out PARAMETER_DESCRIPTION voicesParameterDescription) == RESULT.OK
						? voicesParameterDescription.id
						: default
				}
			};

		static AudioPreferences()
		{
			ApplicationFocusParameterID = RuntimeManager.StudioSystem
					.getParameterDescriptionByName("parameter:/Application_MuteOutOfFocus",
						out PARAMETER_DESCRIPTION applicationFocusDescription) == RESULT.OK
				? applicationFocusDescription.id
				: default;
		}


		/// <summary>
		/// Maps each public category to its backing clamped field; an undefined enum value throws.
		/// </summary>
		private ClampedField<float> GetField(PrefCategory category)
		{
			return category switch
			{
				PrefCategory.Master => master,
				PrefCategory.Effects => effects,
				PrefCategory.Music => music,
				PrefCategory.Voices => voices,
				_ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
			};
		}

		/// <summary>
		/// All four loads share one try block, so an exception in one category is logged and the
		/// categories after it are skipped.
		/// </summary>
		public void LoadAllValues()
		{
			try
			{
				LoadValue(PrefCategory.Master);
				LoadValue(PrefCategory.Effects);
				LoadValue(PrefCategory.Music);
				LoadValue(PrefCategory.Voices);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}


		/// <summary>
		/// Reads the stored, already-clamped value and applies it to the mixer.
		/// </summary>
		private void LoadValue(PrefCategory category)
		{
			float value = GetPrefValue(category);

			switch (category)
			{
				case PrefCategory.Master:
					BusLookup[BusCategory.Master].setVolume(value);
					break;
				// Effects also sets the Ambience and Interface buses, so one slider moves three
				// buses to the same level.
				case PrefCategory.Effects:
					BusLookup[BusCategory.Effects].setVolume(value);
					BusLookup[BusCategory.Ambience].setVolume(value);
					BusLookup[BusCategory.Interface].setVolume(value);
					// The pause-reverb send follows the category volume, so reverb heard while
					// paused scales with that slider.
					RuntimeManager.StudioSystem.setParameterByID(PauseReverbParameterLookup[PrefCategory.Effects], value);
					break;
				case PrefCategory.Music:
					BusLookup[BusCategory.Music].setVolume(value);
					RuntimeManager.StudioSystem.setParameterByID(PauseReverbParameterLookup[PrefCategory.Music], value);
					break;
				case PrefCategory.Voices:
					BusLookup[BusCategory.Voices].setVolume(value);
					RuntimeManager.StudioSystem.setParameterByID(PauseReverbParameterLookup[PrefCategory.Voices], value);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(category), category, null);
			}
		}

		public float GetPrefValue(PrefCategory category) => GetField(category).Value;

		/// <summary>
		/// Assigning through ClampedField clamps the value before LoadValue applies it. Errors are
		/// logged, not rethrown.
		/// </summary>
		public void SetPrefValue(PrefCategory category, float value)
		{
			try
			{
				GetField(category).Value = value;
				LoadValue(category);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Reapplies at once using the current focus state, so switching the option while unfocused
		/// takes effect immediately.
		/// </summary>
		public void SetMuteInBackgroundPreference(bool shouldMute)
		{
			muteInBackground = shouldMute;
			SetApplicationFocus(Application.isFocused);
		}

		public void SetApplicationFocus(bool isFocused)
		{
			// Skips the call when FMOD is not initialized, so the early focus events do not reach
			// StudioSystem.
			if (RuntimeManager.IsInitialized == false)
				return;

			// Sets 1 only when muting is enabled and the window is unfocused; the other three
			// combinations set 0.
			RuntimeManager.StudioSystem.setParameterByID(ApplicationFocusParameterID,
				muteInBackground == true && isFocused == false ? 1f : 0f);
		}
	}
}
