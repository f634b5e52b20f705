/*
 * Shows one input action as a glyph sprite and description text, and gives tutorial actions a
 * looping wobble-and-pulse animation. SetDisplay stores the action and its text. UpdateGlyph
 * resolves the sprite from the current input glyphs, and it also runs on enable and whenever
 * InputGlyphs rebuilds. LateUpdate drives the animation each frame from level time.
 */
using DG.Tweening;
using JetBrains.Annotations;
using LMirman.RewiredGlyphs;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD {
    public sealed class HUDInputGuideGlyph : MonoBehaviour {
        /// <summary>
        /// Seconds added to the animation cycle for each description character.
        /// </summary>
        private const float AlphabetCharacterStagger = 0.0825f;

        [BoxGroup("Components")] [SerializeField] private Image image;
        [BoxGroup("Components")] [SerializeField] private TMP_Text textMesh;

        [BoxGroup("Animation")] [SerializeField]
        private float timeBetweenAnimations = 5f;

        [BoxGroup("Animation")] [SerializeField]
        private float animationTime = 2f;

        [BoxGroup("Animation")] [SerializeField]
        private Vector3 scaleAmplitude = Vector3.one * 1.1f;

        [BoxGroup("Animation")] [SerializeField]
        private int rotationCount = 2;

        [BoxGroup("Animation")] [SerializeField] [Range(0f, 180f)]
        private float rotationAmplitude = 30f;

        [CanBeNull] private InputGuide.InputAction displayAction;

        /// <summary>
        /// Longer descriptions get a longer cycle: a 10-character description adds 0.825 s.
        /// </summary>
        private float StaggerAmount =>
            displayAction == null ? 0 : displayAction.Description.Length * AlphabetCharacterStagger;

        /// <summary>
        /// With the defaults and that 10-character description, a cycle lasts 5 + 2 + 0.825 = 7.825
        /// s.
        /// </summary>
        private float AnimationCycle => timeBetweenAnimations + animationTime + StaggerAmount;

        /// <summary>
        /// Rises from 0 to 1 over the first animationTime seconds of each cycle, then holds at 1
        /// for the rest. For example, 3.5 s into a 7.825 s cycle, 3.5 / 2 clamps to 1. It is driven
        /// by level time, so glyphs with equal cycle lengths animate in step.
        /// </summary>
        private float AnimationT => Mathf.Clamp01(Time.timeSinceLevelLoad % AnimationCycle / animationTime);

        private void OnEnable() {
            UpdateGlyph();

            InputGlyphs.RebuildGlyphs += InputGlyphsOnRebuildGlyphs;
        }

        private void OnDisable() {
            InputGlyphs.RebuildGlyphs -= InputGlyphsOnRebuildGlyphs;
        }

        private void LateUpdate() {
            UpdateAnimation();
        }

        private void UpdateAnimation() {
            RectTransform rt = image.rectTransform;
            //Only animate tutorial actions
            if (displayAction == null || displayAction.Category != InputGuide.Category.Tutorial) {
                rt.localRotation = Quaternion.identity;
                rt.localScale = Vector3.one;
                return;
            }

            // rotationCount is an integer, so the sine ends at 0 when AnimationT reaches 1. With
            // 2, it swings through one full wave of up to ±rotationAmplitude degrees.
            rt.localRotation = Quaternion.Euler(
                0, 0, Mathf.Sin(rotationCount * Mathf.PI * AnimationT) * rotationAmplitude
            );

            // sin(π·t) is 0 at both ends and 1 at t = 0.5, so the scale peaks at scaleAmplitude
            // mid-animation and rests at one.
            rt.localScale = Vector3.Lerp(
                Vector3.one,
                scaleAmplitude,
                Mathf.Sin(Mathf.PI * AnimationT)
            );
        }

        private void SetGlyph(Glyph glyph, AxisRange axisRange) {
            image.sprite = glyph.GetSprite(axisRange);
        }

        public void SetDisplay([CanBeNull] InputGuide.InputAction action) {
            // A null action only hides the glyph; displayAction keeps its previous value.
            if (action == null) {
                gameObject.SetActive(false);
                return;
            }

            displayAction = action;
            textMesh.text = action.Description;
            // Activation depends on the action itself. Becoming active also runs OnEnable, which
            // refreshes the glyph, so the call below matters when the object was already active.
            gameObject.SetActive(action.GetShouldDisplay());

            UpdateGlyph();
        }

        private void InputGlyphsOnRebuildGlyphs() {
            UpdateGlyph();
        }

        private void UpdateGlyph() {
            // Starts as Full for the uninitialized case and is overwritten by the out parameter of
            // each GetCurrentGlyph call.
            AxisRange axisRange = AxisRange.Full;

            if (displayAction == null) {
                SetGlyph(InputGlyphs.UninitializedGlyph, axisRange);
                return;
            }

            Glyph glyph = InputGlyphs.GetCurrentGlyph(
                displayAction.Action,
                displayAction.Pole, out axisRange,
                forceAxis: displayAction.ForceAxis
            );

            // If the primary action only resolves to a fallback glyph and the action allows it,
            // FallbackAction is looked up instead. That lookup uses the same pole and axis
            // forcing, and its axis range replaces the first one.
            if (glyph.IsFallbackGlyph && displayAction.UseFallbackAction) {
                SetGlyph(InputGlyphs.GetCurrentGlyph(
                        displayAction.FallbackAction,
                        displayAction.Pole, out axisRange,
                        forceAxis: displayAction.ForceAxis
                    ),
                    axisRange
                );
            }
            else {
                SetGlyph(glyph, axisRange);
            }
        }
    }
}
