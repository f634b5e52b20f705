/*
 * Waits on the title screen for input from Rewired player 0, then transitions the panel group to
 * nextPanel. The CancelActionId button may advance once the panel has been enabled for
 * advanceWithCancelDelay seconds. Any other advance button waits on a separate timer, which starts
 * negative by introAdvanceDelay on the first visit only, and the advance prompt appears later
 * still.
 */
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class MainMenuTitlePanel : MonoBehaviour
    {
        private const int CancelActionId = 37;

        [Header("Components")]
        [SerializeField] [Required] private MainMenuPanelGroup panelGroup;
        [SerializeField] [Required] private GameObject advanceText;

        [Header("Values")]
        [SerializeField] [Tooltip("Amount of time until the player can press `esc` or equivalent to advance intro")]
        private float advanceWithCancelDelay = 0.5f;
        [SerializeField] [Tooltip("Additional amount of time to prevent any key advance for the first time the player is on the intro panel")] [Min(0f)]
        private float introAdvanceDelay = 3f;
        [SerializeField] [Min(0f)] [Tooltip("Amount of time, in seconds, that the player can't press any key to advance to main menu. Does not prohibit using the `esc` key to advance")]
        private float timeUntilAnyKeyAdvance = 1.5f;
        [SerializeField] [Min(1f)] [Tooltip("Show the continue text after they have been allowed to continue `timeUntilAnyKeyAdvance` multiplied by this value.")]
        private float showContinueTextScalar = 2.0f;

        [SerializeField] private string nextPanel = "file_select";

        private Player player;
        private float anyKeyAdvanceTimer;
        private float timeAwake;

        private bool CanPressAnyKey => anyKeyAdvanceTimer >= timeUntilAnyKeyAdvance;
        private bool ShowPressAnyKey => anyKeyAdvanceTimer >= timeUntilAnyKeyAdvance * showContinueTextScalar;

        private void Awake()
        {
            player = ReInput.players.GetPlayer(0);
            // The first-visit delay starts the timer at -3 with the defaults. Any-key advance then
            // opens after 3 + 1.5 = 4.5 s, and the prompt appears after 3 + 1.5 × 2 = 6 s.
            anyKeyAdvanceTimer = -introAdvanceDelay;
        }

        private void OnEnable()
        {
            // Re-enabling resets a positive timer to 0 but keeps a still-negative one. Later
            // visits therefore wait 1.5 s, and an unfinished first-visit delay is not skipped.
            anyKeyAdvanceTimer = Mathf.Min(anyKeyAdvanceTimer, 0f);
            timeAwake = 0;
            advanceText.SetActive(false);
        }

        private void Update()
        {
            anyKeyAdvanceTimer += Time.deltaTime;
            timeAwake += Time.deltaTime;
            
            advanceText.SetActive(ShowPressAnyKey);

            // Cancel is checked first and excluded from the any-key branch, so pressing it before
            // advanceWithCancelDelay advances by neither path.
            if (timeAwake > advanceWithCancelDelay && player.GetButtonDown(CancelActionId))
            {
                panelGroup.TransitionToPanel(nextPanel);
            }
            else if (CanPressAnyKey && MathExtensions.GetAdvanceButtonDown(player) && !player.GetButtonDown(CancelActionId))
            {
                panelGroup.TransitionToPanel(nextPanel);
            }
        }
    }
}
