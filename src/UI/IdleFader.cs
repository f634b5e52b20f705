/*
 * Fades a CanvasGroup out after a period with no input from Rewired player 0, and snaps it back
 * when a button is pressed. Update accumulates unscaled idle time, resets it while fading is
 * disallowed or input is held, and maps the time to alpha through IdleStrength.
 */
using JetBrains.Annotations;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public class IdleFader : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField, Min(1f)] private float idleTime = 5f;
        [SerializeField, Min(0.01f)] private float idleFadeTime = 0.5f;

        public bool ShouldFade { get; set; }
        /// <summary>
        /// Stays 0 until idleTime, then rises to 1 over idleFadeTime. With 5 and 0.5, a timer of
        /// 5.25 gives 0.5.
        /// </summary>
        public float IdleStrength => Mathf.Clamp01((idleTimer - idleTime) / idleFadeTime);

        private float idleTimer;
        private Player player;

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void Update()
        {
            // Unscaled time keeps the fade running while the game's timeScale is 0.
            idleTimer += Time.unscaledDeltaTime;

            if (ShouldFade == false || player.GetAnyButton() )
            {
                ResetIdleTime();
            }

            // Alpha is 1 minus the strength, so strength 0.5 gives half alpha.
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, IdleStrength);
        }

        public void ResetIdleTime()
        {
            idleTimer = 0f;
        }
        
        public void SetShouldFade(bool value)
        {
            ShouldFade = value;
        }
    }
}
