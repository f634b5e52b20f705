/*
 * Scrolls a credits text once over timeToComplete seconds. Start fills and sizes the text mesh,
 * then sets Playing; each frame Update advances a 0-to-1 progress and moves the text by it. At 1
 * the state turns Stopped, which hides the text and resets progress, while Paused keeps the text
 * shown at its current offset.
 */
namespace ObraNex.ENA4.UI
{
    using NaughtyAttributes;
    using System;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// UI Element that handles the scrolling credits.
    /// </summary>
    public class CreditsRunnerUI: MonoBehaviour
    {
        [SerializeField, Required] private RectTransform container;
        [SerializeField, Required] private TextAsset textAsset;
        [SerializeField, Required] private TextMeshProUGUI textMesh;
        [SerializeField] private float timeToComplete;

        public enum State
        {
            Stopped,
            Playing,
            Paused,
        }

        private State currentState;
        public State CurrentState => currentState;

        private float progress;

        private void Start()
        {
            LoadText();
            SetState(State.Playing);
        }

        private void Update()
        {
            textMesh.enabled = currentState != State.Stopped;
            switch (currentState)
            {
                case State.Stopped:
                    progress = 0f;
                    break;

                case State.Playing:
                    // Adds deltaTime/timeToComplete each frame, so a 60-second setting at 0.02 s
                    // per frame gains about 0.00033 per frame and reaches 1 after 60 seconds.
                    progress = Mathf.MoveTowards(progress, 1f, Time.deltaTime / timeToComplete);
                    SetTextPosition(textMesh.rectTransform);
                    if (progress >= 1f)
                    {
                        SetState(State.Stopped);
                    }
                    break;

                case State.Paused:
                    SetTextPosition(textMesh.rectTransform);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetState(State state)
        {
            currentState = state;
        }

        [ContextMenu("Load Text")]
        private void LoadText()
        {
            textMesh.text = textAsset.text;
            // Sizes the rect to the text's preferred size so sizeDelta.y is the full text height
            // that SetTextPosition scrolls through.
            textMesh.rectTransform.sizeDelta = new Vector2(textMesh.preferredWidth, textMesh.preferredHeight);
        }

        private void SetTextPosition(RectTransform rectTransform)
        {
            // The offset runs from 0 to text height plus container height; with 2000 and 600,
            // progress 0.5 gives 1300.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, Mathf.Lerp(0f, rectTransform.sizeDelta.y + container.rect.height , progress));
        }
    }
}
