/*
 * A ScriptableObject that holds per-action metadata: an editor-only name, the Rewired action id,
 * and descriptions for the full range and each pole. The entry order sets row order in
 * ControlMapper. Populate rebuilds the list from Rewired's actions sorted by id and works only
 * while Rewired is initialized.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(fileName = "New Action Metadata", menuName = "ENA Dream BBQ/Control Mapper Action Metadata")]
    public class ControlMapperActionMetadata : ScriptableObject
    {
        [System.Serializable]
        public class ActionData
        {
            [Header("Tech")]
            [SerializeField]
            [Tooltip("This is NOT used in engine. This is just used to assist in editing the layout")]
            private string name;
            [SerializeField]
            [Min(0)]
            private int actionId;

            [Header("Descriptions")]
            [SerializeField, TextArea(1, 5)]
            private string description;
            [SerializeField, TextArea(1, 5)]
            private string positiveDescription;
            [SerializeField, TextArea(1, 5)]
            private string negativeDescription;

            public string Name => name;
            public int ActionId => actionId;

            /// <summary>
            /// Full always returns description. Positive or Negative return their own text unless
            /// it is null or whitespace. For example, Negative with a blank negativeDescription
            /// falls through to description, as does any other enum value.
            /// </summary>
            public string GetDescription(AxisRange axisRange)
            {
                switch (axisRange)
                {
                    case AxisRange.Full:
                        return description;
                    case AxisRange.Positive:
                        if (!string.IsNullOrWhiteSpace(positiveDescription))
                            return positiveDescription;
                        break;
                    case AxisRange.Negative:
                        if (!string.IsNullOrWhiteSpace(negativeDescription))
                            return negativeDescription;
                        break;
                }
                
                return description;
            }

            /// <summary>
            /// Used by Populate; the descriptions remain unset until edited in the inspector.
            /// </summary>
            public ActionData(int actionId, string name)
            {
                this.actionId = actionId;
                this.name = name;
            }
        }

        [SerializeField]
        private List<ActionData> actionData = new List<ActionData>();

        public List<ActionData> Data => actionData;

        /// <summary>
        /// Returns without change when Rewired is not ready. Otherwise it clears the list first, so
        /// every description written by hand is discarded.
        /// </summary>
        [ContextMenu("Populate (Requires Application Playing)")]
        private void Populate()
        {
            if (!ReInput.isReady)
            {
                return;
            }
            
            actionData.Clear();
            foreach (InputAction inputAction in ReInput.mapping.Actions.OrderBy(action => action.id))
            {
                actionData.Add(new ActionData(inputAction.id, inputAction.descriptiveName));
            }
        }
    }
}
