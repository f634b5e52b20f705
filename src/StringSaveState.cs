/*
 * Compares a string stored under the key with an expected value and reports the result through the
 * base class's events, writing a default value to the save file when the key is missing.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Persistent Data/String Save State")]
	public sealed class StringSaveState : SaveStateComponent
	{
		[BoxGroup("Data Value")]
		[Tooltip("The value to set for the variable when this component initializes if there is no value already on the save file.")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		private string defaultValue = "default_value";

		[BoxGroup("Data Value")]
		[Tooltip("The string value to check the *equality* of from the safe file.")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		private string expectedValue = "expected_value";

		[BoxGroup("Data Value")]
		[Tooltip("Is the string equality case sensitive? When true the casing must match, when false casing is ignored.")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		private bool caseSensitive = false;

		protected override void Start()
		{
			// Base Start runs first, so isSubscribed is set before SetState checks it. The state
			// is then forced with SetVisibleState, so the events fire even when the result is
			// false, a case SetVisibleStateIfChanged would skip.
			base.Start();
			if (!SaveFile.CurrentSave.HasKey(dataType, key))
			{
				SetState(defaultValue);
				SetVisibleState(GetStateFromValue(defaultValue));
			}
			else
			{
				SetVisibleState(GetStateMet());
			}
		}

		public void SetState(string value)
		{
			SaveFile.CurrentSave.SetClass(dataType, key, value, true);
			// When subscribed, the save file's mutation event drives the update; otherwise the
			// component applies the new value itself.
			if (!isSubscribed) SetVisibleStateIfChanged(GetStateFromValue(value));
		}

		[PublicAPI]
		public void WriteStateSilently(string value)
		{
			if (autoEvaluate) Debug.LogWarning("You have used \"WriteStateSilently\" on a IntegerSaveState component that auto evaluates.\nThis may cause unexpected behaviors since the next time anything mutates the save file the component will evaluate its new state.\n\nYou are encouraged to disable the \"autoEvaluate\" field or use the regular \"SetState\" function.");
			SaveFile.CurrentSave.SetClass(dataType, key, value, false);
		}

		protected override bool GetStateMet()
		{
			string actual = SaveFile.CurrentSave.GetValue(dataType, key, defaultValue);
			return GetStateFromValue(actual);
		}

		private bool GetStateFromValue(string actual)
		{
			// An expected "Open" matches a stored "open" only when caseSensitive is false.
			return string.Equals(actual, expectedValue, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
		}
	}
}
