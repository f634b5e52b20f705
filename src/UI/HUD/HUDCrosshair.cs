/*
 * Shows the crosshair Image only while a player exists, its control is enabled and the crosshair
 * preference is on, checking again every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDCrosshair : MonoBehaviour {
        private Image image;

        private void Awake() {
            image = GetComponent<Image>();
        }

        private void Update() {
            bool playerCanInteract = PlayerCore.Instance != null && PlayerCore.Instance.ControlEnabled;
            image.enabled = playerCanInteract && Preferences.Current.player.crosshair;
        }
    }
}
