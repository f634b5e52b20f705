/*
 * Base for equipment pickers: it gets Rewired player 0 on Awake and closes on any close request.
 * It applies an equipment key to PlayerEquipment and announces the change through a static event.
 */
using System;
using ObraNex.ENA4.Audio;
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public abstract class EquipmentSelectOverlay : OverlayInterface
    {
        /// <summary>
        /// Starts with an empty handler so Invoke never meets a null delegate; the arguments are
        /// the previous key and the new key.
        /// </summary>
        public static event Action<string, string> SwitchedEquipment = (_, _) => { };

        public override bool RevealInput => false;

        /// <summary>
        /// Returning false keeps GameOverlays from setting the overlay input restriction while a
        /// picker is open.
        /// </summary>
        public override bool LockInput => false;

        protected const string EmptyEquipmentKey = "empty";

        protected Player player = null!;

        protected override void Awake()
        {
            base.Awake();
            this.player = ReInput.players.GetPlayer(0);
        }

        public override bool RequestClose()
        {
            this.Close();
            return true;
        }

        protected static void SetActiveEquipment(PlayerEquipment playerEquipment, string equipmentKey)
        {
            Equipment? lastEquipment = playerEquipment.GetCurrentEquipment();
            // A successful switch reports the previous key, or an empty string if nothing was
            // equipped. A failed switch to the item already equipped still raises the event with
            // the same key twice, and any other failure raises nothing.
            if (playerEquipment.SetActiveEquipmentByKey(equipmentKey))
            {
                SwitchedEquipment.Invoke(lastEquipment?.Key ?? string.Empty, equipmentKey);
            }
            else if (playerEquipment.GetIsCurrentEquipment(equipmentKey))
            {
                SwitchedEquipment.Invoke(equipmentKey, equipmentKey);
            }
        }
    }
}
