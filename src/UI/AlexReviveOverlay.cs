/*
 * Waits after opening for either a press of the player's positive UI action or a time limit. A
 * press closes the overlay. If timeUntilNeglect seconds pass first, the configured dialogue event
 * fires and then the overlay closes. Open resets the timer and the hasTakenAction guard, and both
 * outcomes check that guard, so only the first outcome acts per opening.
 */
using System.Runtime.CompilerServices;
using ObraNex.ENA4.UI.HUD.Dialogue;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using ActionID = RewiredConsts.ActionID;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    public class AlexReviveOverlay : OverlayInterface
    {
        /// <summary>
        /// Seconds of open time, limited to 0–600 in the inspector; the default of 420 gives seven
        /// minutes without a press before Neglect runs.
        /// </summary>
        [Range(0, 600)]
        [SerializeField] private float timeUntilNeglect = 420;
        [SerializeField] private string neglectNpcEvent;

        private float timeActive;
        private bool hasTakenAction;
        private Player player;

        protected override void Awake()
        {
            base.Awake();
            player = ReInput.players.GetPlayer(0);
        }

        public override void Open()
        {
            base.Open();
            timeActive = 0;
            hasTakenAction = false;
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            timeActive += Time.deltaTime;
            if (player.GetButtonDown(ActionID.PositiveUI))
            {
                Revive();
                // Returning here skips the timeout check, so a press and an expired timer in the
                // same frame resolve as a revive.
                return;
            }

            if (timeActive > timeUntilNeglect)
            {
                Neglect();
            }
        }

        public override bool RequestClose()
        {
            // Refusing every close request means this class itself closes the overlay only through
            // Revive or Neglect.
            return false;
        }

        private void Revive()
        {
            if(hasTakenAction) return;
            hasTakenAction = true;
            Close();
        }

        private void Neglect()
        {
            if(hasTakenAction) return;
            hasTakenAction = true;
            HUDDialogue.InvokeEvent(neglectNpcEvent);
            Close();
        }
    }
}
