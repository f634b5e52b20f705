/*
 * Scrolls a credits panel upward over scrollTime seconds, then returns to the main menu through
 * mainMenuPanelGroup. A coroutine started on enable and stopped on disable advances a time value t
 * each frame and maps it to the panel's vertical position. Player input can pause the scroll,
 * speed it up, or step it forward and back before the end is reached.
 */
using System.Collections;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    public class CreditsMainMenu : MonoBehaviour
    {
        [SerializeField] private float canvasHeight = 1080;
        [SerializeField, Required] private RectTransform creditsRect;
        [SerializeField, Required] private MainMenuPanelGroup mainMenuPanelGroup;
        [SerializeField, Min(1)] private float scrollTime = 10f;
        /// <summary>
        /// Factor applied to frame time while DialogueSkip is held. With a scrollTime of 10 and a
        /// factor of 8, a full held skip takes 1.25 seconds.
        /// </summary>
        [SerializeField] private float skipMultiplier = 8;
        private Player player;

        private void Awake()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            // Each enable starts again from t = 0, so reopening the credits always starts at the
            // top.
            StartCoroutine(CreditsSequence());
        }
        private void OnDisable()
        {
            StopAllCoroutines();
        }
        private IEnumerator CreditsSequence()
        {
            float t = 0;
            bool isScrolling = true;
            // The loop ends only once t reaches scrollTime. Stepping back can push t below zero,
            // and progress clamps that to 0.
            while (t < scrollTime)
            {
                // MoveV stops automatic scrolling; holding or pressing DialogueSkip resumes it.
                if (player.GetButtonDown(ActionID.MoveV))
                    isScrolling = false;

                if (player.GetButtonDown("DialogueSkip"))
                    isScrolling = true;

                // Each repeat event moves t by one whole second of scroll time and pauses
                // automatic scrolling. The positive direction rewinds and the negative direction
                // advances.
                if (player.GetButtonRepeating("ScrollCredits"))
                {
                    isScrolling = false;
                    t -= 1;
                }
                else if (player.GetNegativeButtonRepeating("ScrollCredits"))
                {
                    isScrolling = false;
                    t += 1;
                }

                if (isScrolling)
                    t += player.GetButton("DialogueSkip") ? Time.deltaTime * skipMultiplier : Time.deltaTime;

                float progress = Mathf.Clamp01(t / scrollTime);

                // The total travel is the panel's own height plus one canvas height. For example,
                // with a 3000 high panel, a canvas of 1080 and progress 0.5, y is 2040.
                creditsRect.anchoredPosition = new Vector2(0, (creditsRect.sizeDelta.y + canvasHeight) * progress);
                yield return null;
            }
            mainMenuPanelGroup.Return();
        }
    }
}
