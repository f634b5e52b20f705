/*
 * Turns the Rewired previous/next tab buttons of player 0 into panel-switch actions on the
 * attached ActionEmitter, and does nothing while UIFunctions reports focus.
 */
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [RequireComponent(typeof(ActionEmitter))]
    public class UIActionEmitterInput : MonoBehaviour {
        /// <summary>
        /// Rewired action ids polled on player 0.
        /// </summary>
        private const int PreviousActionTabId = 40;
        private const int NextActionTabId = 41;

        private Player player;
        private ActionEmitter uiActionEmitter;

        private void Start() {
            player = ReInput.players.GetPlayer(0);
            uiActionEmitter = GetComponent<ActionEmitter>();
        }

        private void Update() {
            if (UIFunctions.IsFocused) {
                return;
            }

            // Only one action fires per frame: if both buttons go down together, previous wins.
            if (player.GetButtonDown(PreviousActionTabId)) {
                uiActionEmitter.InvokeAction((int)ENA4UIAction.PreviousPanel);
            }
            else if (player.GetButtonDown(NextActionTabId)) {
                uiActionEmitter.InvokeAction((int)ENA4UIAction.NextPanel);
            }
        }
    }
}
