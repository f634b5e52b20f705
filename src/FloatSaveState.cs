/*
 * Turns a float save-file entry into a true/false condition by comparing it against expectedValue,
 * with precision as the tolerance. Start writes defaultValue when the key is absent. SetState
 * stores a value and, unless isSubscribed is set, updates the visible state from the comparison.
 * GetStateMet runs the same comparison on the stored value, so both paths share GetStateFromValue.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Persistent Data/Float Save State")]
    public sealed class FloatSaveState : SaveStateComponent
    {
        /// <summary>
        /// Backing values run from -1 to 1, and an unassigned comparison field is 0, which selects
        /// ApproximatelyEqual.
        /// </summary>
        private enum FloatComparison
        {
            LessThan = -1,
            ApproximatelyEqual = 0,
            GreaterThan = 1
        };

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("The value to compare the save data value about.\n\n" +
                 "Example: Value of 2 and comparison `Less Than` is true when `save value is < 2`")]
        private float expectedValue = 1f;

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("The value to set for the variable when this component initializes if there is no value already on the save file.")]
        private float defaultValue = 0;

        /// <summary>
        /// Unlike the other data fields, this one is not locked during play, so changing it in the
        /// inspector alters every later evaluation.
        /// </summary>
        [SerializeField]
        [BoxGroup("Data Value")]
        [Tooltip("If the two floating point numbers are within this range they are considered similar and will pass the condition (regardless of `comparison` value.")]
        [Range(0.0001f, 0.01f)]
        private float precision = 0.005f;

        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("Meet the condition when: save value {comparison} expected")]
        private FloatComparison comparison;

        protected override void Start()
        {
            base.Start();

            if (!SaveFile.CurrentSave.HasKey(dataType, key))
            {
                SetState(defaultValue);
                // The visible state is set explicitly here because SetState returns before its own
                // visible update while isSubscribed is true.
                SetVisibleState(GetStateFromValue(defaultValue));
                return;
            }

            SetVisibleState(GetStateMet());
        }

        public void SetState(float value)
        {
            SaveFile.CurrentSave.SetStruct(dataType, key, value);

            if (isSubscribed)
                return;

            SetVisibleStateIfChanged(GetStateFromValue(value));
        }

        [PublicAPI]
        public void WriteStateSilently(float value)
        {
            if (autoEvaluate)
            {
                Debug.LogWarning("You have used \"WriteStateSilently\" on a FloatSaveState component that auto evaluates.\n" +
                                 "This may cause unexpected behaviors since the next time anything mutates the save file the component will evaluate its new state.\n\n" +
                                 "You are encouraged to disable the \"autoEvaluate\" field or use the regular \"SetState\" function.");
            }
            
            // Writes with false as the extra argument and leaves the visible state alone.
            SaveFile.CurrentSave.SetStruct(dataType, key, value, false);
        }

        protected override bool GetStateMet()
        {
            var actual = SaveFile.CurrentSave.GetValue(dataType, key, defaultValue);
            return GetStateFromValue(actual);
        }

        private bool GetStateFromValue(float actual)
        {
            // The tolerance widens each test toward the expected value. With expectedValue 2 and
            // precision 0.005, LessThan passes for 2.004 but not 2.006, GreaterThan passes for
            // 1.996, and ApproximatelyEqual passes from 1.995 to 2.005. A comparison value outside
            // the enum throws.
            return comparison switch
            {
                FloatComparison.LessThan           => actual < expectedValue + precision,
                FloatComparison.ApproximatelyEqual => Mathf.Abs(actual - expectedValue) <= precision,
                FloatComparison.GreaterThan        => actual > expectedValue - precision,
                _                                  => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
