/*
 * Binds a boolean save-file entry to the base save-state component. Start seeds the entry with
 * defaultState when it is missing. SetState writes a value and, unless isSubscribed is set,
 * refreshes the visible state. GetStateMet reads the entry back as the condition.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Persistent Data/Boolean Save State")]
    public sealed class BooleanSaveState : SaveStateComponent
    {
        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        [BoxGroup("Data Value")]
        [Tooltip("The state this variable is set to if it is not present on the save file upon initialization.")]
        private bool defaultState = false;

        protected override void Start()
        {
            base.Start();
            
            if (!SaveFile.CurrentSave.HasKey(dataType, key))
            {
                // On a missing key the default is written and the visible state is then set
                // explicitly, because SetState skips its own visible update whenever isSubscribed
                // is true.
                SetState(defaultState);
                SetVisibleState(defaultState);
                return;
            }

            SetVisibleState(GetStateMet());
        }

        public void SetState(bool value)
        {
            SaveFile.CurrentSave.SetStruct(dataType, key, value);

            if (isSubscribed)
                return;

            SetVisibleStateIfChanged(value);
        }

        [PublicAPI]
        public void WriteStateSilently(bool value)
        {
            if (autoEvaluate)
            {
                Debug.LogWarning("You have used \"WriteStateSilently\" on a BooleanSaveState component that auto evaluates.\n" +
                                 "This may cause unexpected behaviors since the next time anything mutates the save file the component will evaluate its new state.\n\n" +
                                 "You are encouraged to disable the \"autoEvaluate\" field or use the regular \"SetState\" function.");
            }

            // Unlike SetState, this passes false as the extra SetStruct argument and never touches
            // the visible state.
            SaveFile.CurrentSave.SetStruct(dataType, key, value, false);
        }

        protected override bool GetStateMet()
        {
            return SaveFile.CurrentSave.GetValue(dataType, key, defaultState);
        }
    }
}
