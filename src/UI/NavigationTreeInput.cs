/*
 * Each frame, when player 0 presses the cancel action and UIFunctions.IsFocused is false, steps
 * the sibling NavigationTreeRoot back to the parent of its active node.
 */
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(NavigationTreeRoot))]
    public class NavigationTreeInput : MonoBehaviour
    {
        private const int CancelActionId = 37;

        private Player player;
        private NavigationTreeRoot root;

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
            root = GetComponent<NavigationTreeRoot>();
        }

        private void Update()
        {
            if (player.GetButtonDown(CancelActionId) && !UIFunctions.IsFocused)
            {
                root.Return();
            }
        }
    }
}
