/*
 * Holds the inventory pause visuals, keeping their canvas hidden from Start until
 * SetInventoryPauseVisible shows it.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class GameOverlaysVisuals : MonoBehaviour
    {
        #region Editor Fields

        [SerializeField, Required]
        private PauseImageEffect inventoryPauseImage = null!;

        [SerializeField, Required]
        private Canvas inventoryPauseCanvas = null!;

        #endregion

        public PauseImageEffect InventoryPauseImage => this.inventoryPauseImage;

        private void Start()
        {
            this.SetInventoryPauseVisible(false);
        }

        /// <summary>
        /// Showing the canvas also resets the pause image material; hiding only disables the
        /// canvas.
        /// </summary>
        public void SetInventoryPauseVisible(bool value)
        {
            this.inventoryPauseCanvas.enabled = value;

            if (value)
            {
                this.inventoryPauseImage.ResetMaterial();
            }
        }
    }
}
