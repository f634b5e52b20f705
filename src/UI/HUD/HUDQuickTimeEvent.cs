/*
 * Shows the quick-time-event meter while the player is in one. State-change events switch the
 * canvas on and off, and the fill follows the player's progress each frame. Each input event pops
 * the scale up to 1.05 times, and it then eases back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDQuickTimeEvent : MonoBehaviour {
        [SerializeField] private Canvas canvas;
        [SerializeField] private Image fillImage;

        private bool inQuickTime;

        private RectTransform rectTransform;
        private Vector3 initialScale;

        private void Awake() {
            rectTransform = GetComponent<RectTransform>();
            initialScale = rectTransform.localScale;
        }

        /// <summary>
        /// Picks up a quick-time event that was already running before this object enabled its
        /// listeners.
        /// </summary>
        private void Start() {
            UpdateState();
        }

        private void Update() {
            if (!inQuickTime || PlayerCore.Instance == null) {
                return;
            }

            float value = PlayerCore.Instance.Status.QuickTimeProgress;

            // Takes the larger of an ease-in curve and half the raw progress, so early progress
            // still shows. At 0.2 the ease gives about 0.05 and the half gives 0.1; at 0.5 the
            // ease gives about 0.29 against 0.25.
            float easedValue = DOVirtual.EasedValue(0, 1, value, Ease.InSine);
            fillImage.fillAmount = Mathf.Clamp01(Mathf.Max(easedValue, value / 2f));

            //Ensure that large framerate hitches do not cause big jumps in scaling
            rectTransform.localScale =
                MathExtensions.ExponentialDecay(rectTransform.localScale, initialScale, 16, Time.deltaTime);
        }

        private void OnEnable() {
            PlayerStatus.QuickTimeStateChange += PlayerStatusOnQuickTimeStateChange;
            PlayerStatus.QuickTimeInput += PlayerStatusOnQuickTimeInput;
        }

        private void OnDisable() {
            PlayerStatus.QuickTimeStateChange -= PlayerStatusOnQuickTimeStateChange;
            PlayerStatus.QuickTimeInput -= PlayerStatusOnQuickTimeInput;
        }

        private void PlayerStatusOnQuickTimeStateChange() {
            UpdateState();
        }

        private void UpdateState() {
            // Clears any leftover pulse, so each event starts at the resting scale.
            rectTransform.localScale = initialScale;
            inQuickTime = PlayerCore.Instance != null && PlayerCore.Instance.Status.InQuickTimeEvent;
            // Toggling the Canvas rather than the GameObject keeps this component enabled, so its
            // event subscriptions survive while hidden.
            canvas.enabled = inQuickTime;
        }

        private void PlayerStatusOnQuickTimeInput() {
            rectTransform.localScale = initialScale * 1.05f;
        }
    }
}
