/*
 * Holds a list of HUD input hints and registers them with HUDInputGuide as one context. That
 * happens on enable and disable, or through AddContext and RemoveContext when automatic management
 * is off. Each action decides its own visibility from the input preferences and from boolean flags
 * in the save file's InputGuide data. An action is cleared by setting its save key true, either on
 * a button press or release checked in Update or explicitly through SetSaveKey. SetSaveKey marks
 * the HUD dirty whenever a flag first appears or changes value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObraNex.ENA4.UI.HUD;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
    [PublicAPI, DisallowMultipleComponent, AddComponentMenu("ENA/ UI/Input Guide")]
    public class InputGuide : MonoBehaviour
    {
        [Serializable]
        public class InputAction
        {
            [Serializable]
            public class Prerequisite
            {
                [Tooltip("The expected state for the prerequisite to be considered valid. In most cases should be true.")]
                [SerializeField]
                private bool expectedState = true;

                [Tooltip("Only show this input action if a prerequisite input action's save key has been cleared.")]
                [SerializeField]
                private string saveKey;
                
                /// <summary>
                /// A blank key counts as true, and a missing save entry reads as false.
                /// </summary>
                private bool SaveState => string.IsNullOrWhiteSpace(saveKey) || SaveFile.CurrentSave.GetStruct(DataType.InputGuide, saveKey, false);

                /// <summary>
                /// Example: expectedState false with the stored flag true is not fulfilled; with
                /// default settings a blank key is always fulfilled.
                /// </summary>
                public bool IsFulfilled => SaveState == expectedState;
            }
            
            [Header("Input")]
            [Tooltip("The text describing this input action on the HUD")]
            [SerializeField]
            private string description;
            [ActionIdProperty(typeof(RewiredConsts.ActionID)), SerializeField]
            private int action;
            [SerializeField]
            private Pole pole;
            [Tooltip("When true prefer a full axis input instead of a single direction. Should usually be false.")]
            [SerializeField]
            private bool forceAxis;
            
            [Header("Clear Context")]
            [SerializeField]
            private Category category;
            [Tooltip("The context in which this input action is automatically considered 'cleared'. Clearing an input action hides it from the hud in dynamic mode.")]
            [SerializeField]
            private ClearContext clearContext = ClearContext.Explicit;
            [Tooltip("The id for this input action on the save file.")]
            [SerializeField]
            private string saveKey;
            [Tooltip("What save key states are required for the this input action to be displayed.")]
            [SerializeField]
            private Prerequisite[] prerequisites;

            [Header("Exceptions")]
            [SerializeField]
            private bool useFallbackAction;
            [Tooltip("If the first action is uninitialized, fallback to this action optionally. Should usually not be defined.")]
            [ActionIdProperty(typeof(RewiredConsts.ActionID)), SerializeField]
            private int fallbackAction;
            
            public string Description => description;
            public int Action => action;
            public Pole Pole => pole;
            public bool ForceAxis => forceAxis;
            public Category Category => category;
            public ClearContext ClearContext => clearContext;
            public string SaveKey => saveKey;
            
            public bool UseFallbackAction => useFallbackAction;
            public int FallbackAction => fallbackAction;

            /// <summary>
            /// Never hides every action and Always shows every action; Dynamic shows an action not
            /// yet cleared whose prerequisites hold. Tutorial actions also need the tutorial guides
            /// preference.
            /// </summary>
            public bool GetShouldDisplay()
            {
                UserInputPreferences preferences = Preferences.Current.input;
                if (preferences.inputGuideContext == DisplayContext.Never || (category == Category.Tutorial && !preferences.showTutorialInputGuides))
                    return false;
                // A blank saveKey means the action can never be cleared.
                bool isCleared = !string.IsNullOrWhiteSpace(saveKey) && SaveFile.CurrentSave.GetStruct(DataType.InputGuide, saveKey, false);
                // Always skips the cleared and prerequisite checks but not the Never and tutorial
                // checks above. An empty prerequisites array counts as fulfilled.
                return preferences.inputGuideContext == DisplayContext.Always || (!isCleared && Array.TrueForAll(prerequisites, prerequisite => prerequisite.IsFulfilled));
            }
        }

        public enum Category
        {
            Default,
            Tutorial
        }

        public enum DisplayContext
        {
            Never,
            Dynamic,
            Always
        }

        /// <summary>
        /// InputDown and InputUp are cleared by this component's Update; Explicit only through
        /// SetSaveKey or the Mark methods.
        /// </summary>
        public enum ClearContext
        {
            InputDown,
            InputUp,
            Explicit
        }

        [Tooltip("When true: automatically add the context in OnEnable and remove the context in OnDisable.")]
        [SerializeField]
        private bool automaticallyManageContext = true;

        [SerializeField]
        private List<InputAction> inputActions = new List<InputAction>();

        /// <summary>
        /// Gates the Update clear checks, so hints that are not registered are not cleared.
        /// </summary>
        private bool isInContext;
        /// <summary>
        /// Assigned in Start, which runs before the first Update that reads it.
        /// </summary>
        private Player player;

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            if (automaticallyManageContext)
                AddContext();
        }
        private void OnDisable()
        {
            if (automaticallyManageContext)
                RemoveContext();
        }

        public void AddContext()
        {
            // The same list instance is passed to add and to remove.
            HUDInputGuide.AddContext(inputActions);
            isInContext = true;
        }

        public void RemoveContext()
        {
            HUDInputGuide.RemoveContext(inputActions);
            isInContext = false;
        }

        private void Update()
        {
            CheckLocalInputClearContexts();
        }
        
        // Local input clear checks, as HUDInputGuide only runs while visible
        // We can always clear things like 'move' even though the player can't immediately see the result
        private void CheckLocalInputClearContexts()
        {
            if (!isInContext) return;
            
            foreach (var inputAction in inputActions)
            {
                // Every matching press writes the flag again and calls SetDirty, even when the
                // flag is already true.
                if (inputAction.ClearContext == ClearContext.InputDown && player.GetButtonDown(inputAction.Action))
                {
                    SetSaveKey(inputAction.SaveKey, true);
                    HUDInputGuide.SetDirty();
                }
                else if (inputAction.ClearContext == ClearContext.InputUp && player.GetButtonUp(inputAction.Action))
                {
                    SetSaveKey(inputAction.SaveKey, true);
                    HUDInputGuide.SetDirty();
                }
            }
        }
        
        /// <summary>
        /// Static, so other components can set flags without holding an InputGuide.
        /// </summary>
        public static void SetSaveKey(string saveKey, bool value)
        {
            // prevValue reports whether the key existed; readPrevValue holds its stored value.
            var prevValue = SaveFile.CurrentSave.TryGetStruct(DataType.InputGuide, saveKey, out bool readPrevValue);
            SaveFile.CurrentSave.SetStruct(DataType.InputGuide, saveKey, value, true);
            
            // Example: a missing key set true marks the HUD dirty; a key already true set true
            // again does not.
            if (!prevValue || value != readPrevValue)
                HUDInputGuide.SetDirty();
        }
        
        /// <summary>
        /// Instance wrappers with a fixed value; they route through SetSaveKey, so the same dirty
        /// rules apply.
        /// </summary>
        public void MarkSaveKeyTrue(string saveKey) => SetSaveKey(saveKey, true);

        public void MarkSaveKeyFalse(string saveKey) => SetSaveKey(saveKey, false);
    }
}
