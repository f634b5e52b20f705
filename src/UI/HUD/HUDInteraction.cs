/*
 * Shows the interaction hover icon and hold-progress bar for whatever the player's interactor is
 * targeting. Start waits for the player to exist, then subscribes to InteractionUpdated. Each
 * update picks the hover asset, toggles visibility through the CanvasGroup and sets the bar fill.
 */
using System.Collections;
using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDInteraction : MonoBehaviour {
        [SerializeField] private Image progressBar;

        [SerializeField] private SpriteAnimator hoverAnimator;
        [SerializeField] private InteractableHoverAsset defaultHoverAsset;

        private bool isVisible;
        private PlayerInteractor player;
        private CanvasGroup canvasGroup;

        private InteractableHoverAsset hoverAsset;

        /// <summary>
        /// A coroutine, so the HUD can load before the player. It starts hidden and subscribes once
        /// PlayerCore.Instance appears.
        /// </summary>
        private IEnumerator Start() {
            canvasGroup = GetComponent<CanvasGroup>();
            SetVisibility(false);

            yield return new WaitUntil(() => PlayerCore.Instance != null);
            player = PlayerCore.Instance.Interactor;

            player.InteractionUpdated += Player_InteractionUpdated;
        }

        private void OnDestroy() {
            // player stays null if this is destroyed before the wait ends, so there may be nothing
            // to unsubscribe.
            if (player != null) {
                player.InteractionUpdated -= Player_InteractionUpdated;
            }
        }

        private void Player_InteractionUpdated() {
            bool hasTarget = player.Target != null;
            // A target's own hover asset wins; with no target or no custom asset, the default is
            // used.
            InteractableHoverAsset targetAsset = hasTarget && player.Target.CustomHoverAsset != null ? player.Target.CustomHoverAsset : defaultHoverAsset;
            // Only a change of asset restarts the hover animation, so repeated updates for the
            // same asset leave it playing.
            if (targetAsset != hoverAsset) {
                SetAsset(targetAsset);
            }

            // The icon is shown only for a ready target whose asset allows it.
            bool v = hasTarget && targetAsset.ShowHoverIcon && player.Target.IsReady;
            if (isVisible != v) {
                SetVisibility(v);
            }

            if (isVisible) {
                // The bar shows held progress only while the interact input is down, and drops to
                // 0 on release.
                progressBar.fillAmount = player.Target.InputDown ? player.Target.GetHeldProgress() : 0f;
            }
        }

        private void SetVisibility(bool state) {
            // Hiding through alpha and raycast flags keeps this GameObject active and its
            // subscription in place.
            canvasGroup.alpha = state ? 1 : 0;
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
            isVisible = state;
        }

        private void SetAsset(InteractableHoverAsset value) {
            hoverAsset = value;
            hoverAnimator.Play(value.HoverAnimation);
        }
    }
}
