/*
 * Moves the sibling TabGroup to the next or previous tab when player 0 presses the page-right or
 * page-left action, polled every frame.
 */
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [RequireComponent(typeof(TabGroup))]
    public class TabGroupInput : MonoBehaviour {
        /// <summary>
        /// Rewired action IDs passed to GetButtonDown.
        /// </summary>
        private const int NavPageRightAction = 38;
        private const int NavPageLeftAction = 39;

        private Player player;
        private TabGroup tabGroup;

        private void Start() {
            player = ReInput.players.GetPlayer(0);
            tabGroup = GetComponent<TabGroup>();
        }

        private void Update() {
            if (player.GetButtonDown(NavPageRightAction)) {
                tabGroup.SetNextTab();
                // Right wins when both are pressed in one frame, so at most one tab step happens
                // per frame.
                return;
            }

            if (player.GetButtonDown(NavPageLeftAction)) {
                tabGroup.SetPreviousTab();
            }
        }
    }
}
