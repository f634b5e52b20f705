/*
 * Turns an integer save-file entry into a true/false condition by comparing it exactly against
 * expectedValue. Start seeds defaultValue when the key is absent. SetState stores a value and,
 * unless isSubscribed is set, updates the visible state from the comparison. GetStateMet applies
 * the same comparison to the stored value, read with defaultValue as the fallback argument.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Persistent Data/Integer Save State")]
    public sealed class IntegerSaveState : SaveStateComponent
    {
        /// <summary>
        /// Backing values run from -2 to 2, and an unassigned comparison field is 0, which selects
        /// Equal.
        /// </summary>
        private enum IntegerComparison
        {
            LessThan = -2,
            LessThanEqualTo = -1,
            Equal = 0,
            GreaterThanEqualTo = 1,
            GreaterThan = 2
        };

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("The value to compare the save data value about.\n\n" +
                 "Example: Value of 2 and comparison `Less Than` is true when `save value is < 2`")]
        private int expectedValue = 1;

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("The value to set for the variable when this component initializes if there is no value already on the save file.")]
        private int defaultValue = 0;

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("Meet the condition when: save value {comparison} expected")]
        private IntegerComparison comparison;

        protected override void Start()
        {
            base.Start();

            if (!SaveFile.CurrentSave.HasKey(dataType, key))
            {
                SetState(defaultValue);
                // Set explicitly because SetState skips the visible update while isSubscribed is
                // true.
                SetVisibleState(GetStateFromValue(defaultValue));
                return;
            }

            SetVisibleState(GetStateMet());
        }

        public void SetState(int value)
        {
            // The value is written even when the component is subscribed; only the visible update
            // is skipped.
            SaveFile.CurrentSave.SetStruct(dataType, key, value);

            if (isSubscribed)
                return;

            SetVisibleStateIfChanged(GetStateFromValue(value));
        }

        [PublicAPI]
        public void WriteStateSilently(int value)
        {
            if (autoEvaluate)
            {
                Debug.LogWarning("You have used \"WriteStateSilently\" on a IntegerSaveState component that auto evaluates.\n" +
                                 "This may cause unexpected behaviors since the next time anything mutates the save file the component will evaluate its new state.\n\n" +
                                 "You are encouraged to disable the \"autoEvaluate\" field or use the regular \"SetState\" function.");
            }
            
            // Apart from the warning, this differs from SetState in the false extra argument and
            // in never updating the visible state.
            SaveFile.CurrentSave.SetStruct(dataType, key, value, false);
        }

        protected override bool GetStateMet()
        {
            var actual = SaveFile.CurrentSave.GetValue(dataType, key, defaultValue);
            return GetStateFromValue(actual);
        }

        private bool GetStateFromValue(int actual)
        {
            // Comparisons are exact, with no tolerance. With expectedValue 1, LessThanEqualTo is
            // true for a stored 1 and false for 2, while LessThan is false for 1. Values outside
            // the enum throw ArgumentOutOfRangeException.
            return comparison switch
            {
                IntegerComparison.LessThan => actual < expectedValue,
                IntegerComparison.LessThanEqualTo => actual <= expectedValue,
                IntegerComparison.Equal => actual == expectedValue,
                IntegerComparison.GreaterThanEqualTo => actual >= expectedValue,
                IntegerComparison.GreaterThan => actual > expectedValue,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
