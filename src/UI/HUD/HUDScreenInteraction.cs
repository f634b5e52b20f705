/*
 * Shows a call prompt while ScreenInteractionQueue holds a pending interaction that asks for an
 * interface. It refreshes on enable and on each pending-state change event, not every frame.
 */
using LMirman.RewiredGlyphs;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDScreenInteraction : MonoBehaviour {
        /// <summary>
        /// Passed to InputGlyphs to find the glyph the prompt tells the player to press.
        /// </summary>
        private const int SelectActionId = 5;

        [SerializeField, Required] private GameObject container;
        [SerializeField, Required] private TMP_Text textMesh;

        private void OnEnable() {
            UpdateVisualState();

            ScreenInteractionQueue.PendingStateChange += ScreenInteractionQueueOnPendingStateChange;
        }

        private void OnDisable() {
            ScreenInteractionQueue.PendingStateChange -= ScreenInteractionQueueOnPendingStateChange;
        }

        private void ScreenInteractionQueueOnPendingStateChange() {
            UpdateVisualState();
        }

        /// <summary>
        /// The container shows only when a pending interaction exists and its showInterface is set;
        /// both other cases hide it.
        /// </summary>
        private void UpdateVisualState() {
            if (ScreenInteractionQueue.PendingInteraction != null) {
                if (ScreenInteractionQueue.PendingInteraction.showInterface) {
                    container.SetActive(true);
                    
                    // The glyph is looked up when the prompt is built. Its text therefore reflects
                    // the input device active at that moment, until the next state change or
                    // enable.
                    Glyph glyphToUse = InputGlyphs.GetCurrentGlyph(SelectActionId, Pole.Positive, out AxisRange axisRange);
                    textMesh.text = "You have a call c:\nPress " + glyphToUse.GetDescription(axisRange) + " to answer!!!";
                }
                else {
                    container.SetActive(false);
                }
            }
            else {
                container.SetActive(false);
            }
        }
    }
}
