/*
 * Animates a SupporterContentWindow's opening, closing and left or right cycling with coroutines.
 * Each coroutine eases a normalized time with DOTween's EasedValue and drives the canvas alpha,
 * background alpha, output offset or output scale. Each one snaps to a fixed state through
 * SetStateImmediately at the start and at the end. PlayAnimation stops any running coroutine
 * first, so a new animation starts from that snapped state rather than from where the previous one
 * stopped.
 */
using System;
using System.Collections;
using DG.Tweening;
using ObraNex.ENA4.Rendering;
using LMirman.Utilities;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(SupporterContentWindow))]
    public class SupporterContentWindowAnimator : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField, Required] private CanvasGroup canvasGroup;
        [SerializeField, Required] private Image backgroundImage;
        [SerializeField, Required] private RectTransform outputs;

        [Header("Open Animation")]
        [SerializeField, Min(0)] private float openAnimationTime = 0.3f;
        [SerializeField] private Ease openAnimationEase = Ease.OutQuad;
        [SerializeField] private Vector2 openAnchorPositionOffset = new Vector2(0.0f, -1024.0f);

        [Header("Close Animation")]
        [SerializeField, Min(0)] private float closeAnimationTime = 0.2f;
        [SerializeField] private Ease closeAnimationEase = Ease.OutQuad;
        [SerializeField, Range(0.0f, 2.0f)] private float closeOutputScaleFactor = 1.0f;

        [Header("Cycle Animation")]
        [SerializeField] private float cycleAnimationTime = 0.2f;
        [SerializeField] private Ease cycleAnimationEase = Ease.OutBack;
        [SerializeField] private Vector2 cycleAnchorPositionOffset = new Vector2(128.0f, 0.0f);


        /// <summary>
        /// The background colour as authored. Its alpha is the target when the window is fully
        /// visible.
        /// </summary>
        private Color backgroundColor;

        private SupporterContentWindow contentWindow;


        private void Awake()
        {
            contentWindow = GetComponent<SupporterContentWindow>();

            backgroundColor = backgroundImage.color;
        }

        public void PlayAnimation(Animation value)
        {
            // Stops every coroutine on this component, not only earlier animations.
            StopAllCoroutines();

            switch (value)
            {
                case Animation.Opening:
                    StartCoroutine(AnimateOpening());
                    break;
                case Animation.Closing:
                    StartCoroutine(AnimateClosing());
                    break;
                case Animation.MoveToPrevious:
                    StartCoroutine(AnimateCycle(true));
                    break;
                case Animation.MoveToNext:
                    StartCoroutine(AnimateCycle(false));
                    break;
                default:
                    // Any value outside the four enum members throws.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        private void SetStateImmediately(bool visible)
        {
            // Resets the offset and scale left by earlier animations, so visibility changes only
            // alpha and input blocking.
            contentWindow.OutputOffset = Vector2.zero;
            outputs.localScale = Vector3.one;
            canvasGroup.alpha = (visible ? 1 : 0);
            canvasGroup.interactable = visible;
            canvasGroup.blocksRaycasts = visible;
            backgroundImage.color = backgroundColor.SetA(visible ? backgroundColor.a : 0f);
        }

        private IEnumerator AnimateOpening()
        {
            SetStateImmediately(false);

            var outputOpenPos = openAnchorPositionOffset;

            float timer = 0;
            // A zero duration skips the loop and shows the final state at once. Time is scaled, so
            // the animation stalls at timeScale 0.
            while (timer < openAnimationTime)
            {
                timer += Time.deltaTime;
                float normalizedTime = Mathf.Clamp01(timer / openAnimationTime);
                float easedTime = DOVirtual.EasedValue(0.0f, 1.0f, normalizedTime, openAnimationEase);
                canvasGroup.alpha = Mathf.Lerp(0.0f, 1.0f, easedTime);
                backgroundImage.color = backgroundColor.SetA(Mathf.Lerp(0f, backgroundColor.a, easedTime));
                // LerpUnclamped keeps easing overshoot, so an overshooting ease can carry the
                // output past zero before settling.
                contentWindow.OutputOffset = Vector2.LerpUnclamped(outputOpenPos, Vector2.zero, easedTime);
                yield return null;
            }

            SetStateImmediately(true);
        }

        private IEnumerator AnimateClosing()
        {
            // The finally block deactivates the window and resets it to hidden after the loop ends
            // or if the loop throws.
            try
            {
                SetStateImmediately(true);

                float timer = 0.0f;
                while (timer < closeAnimationTime)
                {
                    timer += Time.deltaTime;
                    float normalizedTime = Mathf.Clamp01(timer / closeAnimationTime);
                    float easedTime = DOVirtual.EasedValue(0.0f, 1.0f, normalizedTime, closeAnimationEase);
                    canvasGroup.alpha = Mathf.Lerp(1.0f, 0.0f, easedTime);
                    backgroundImage.color = backgroundColor.SetA(Mathf.Lerp(backgroundColor.a, 0f, easedTime));
                    // A factor of 1 keeps the scale, and 0.8 shrinks the output to 80% by the end.
                    outputs.localScale = Vector2.LerpUnclamped(Vector2.one, Vector2.one * closeOutputScaleFactor, easedTime);
                    yield return null;
                }
            }
            finally
            {
                gameObject.SetActive(false);
                SetStateImmediately(false);
            }
        }

        private IEnumerator AnimateCycle(bool invert)
        {
            SetStateImmediately(true);

            // Moving to the previous item slides in from the opposite side.
            var outputOffsetPos = invert ? -cycleAnchorPositionOffset : cycleAnchorPositionOffset;

            float timer = 0;
            while (timer < cycleAnimationTime)
            {
                timer += Time.deltaTime;
                float normalizedTime = Mathf.Clamp01(timer / cycleAnimationTime);
                float easedTime = DOVirtual.EasedValue(0.0f, 1.0f, normalizedTime, cycleAnimationEase);
                // The slide is scaled down as the focus weight rises. With an offset of 128, eased
                // time 0.5 and weight 0, the output sits at 64. At weight 1 it does not move.
                contentWindow.OutputOffset = Vector2.LerpUnclamped(outputOffsetPos, Vector2.zero, easedTime) * (1f - contentWindow.OutputFocusWeight);
                yield return null;
            }

            SetStateImmediately(true);
        }

        public enum Animation
        {
            Opening,
            Closing,
            MoveToPrevious,
            MoveToNext
        }
    }
}
