/*
 * Drives the main menu borders, emoji and back button from the panel group's state. With no
 * pending transition, it opens the borders and allows input once they are mostly open. When a
 * target panel is set, it closes the borders, holds, rotates toward the target layout's rotation,
 * holds again while easing the tile count, then switches the panel immediately. The group's
 * ItemChanged handler then copies the new panel's layout onto the borders. LateUpdate places emoji
 * visuals and slides the back button using the same open weight. Emoji properties are generated
 * once, from a System.Random seeded by SaveRandomizer.IdentifyHash.
 */
using System;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MainMenuBordersAnimator : MonoBehaviour
    {
        [Header("Components")] 
        [SerializeField, NaughtyAttributes.Required] private MainMenuBorders borders;
        [SerializeField, NaughtyAttributes.Required] private MainMenuPanelGroup panelGroup;

        [Header("Animation Values")]
        [SerializeField, Range(0.1f, 3f)] private float openMotionDuration = 0.75f;
        [SerializeField] private AnimationCurve openMotionCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private float holdTime = 0.4f;
        [SerializeField, Range(0.1f, 3f)] private float rotationDuration = 0.4f;
        [SerializeField] private AnimationCurve rotationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Header("Default Value")]
        [SerializeField] private MainMenuBorders.Layout fallbackLayout;

        [Header("Emoji")]
        [SerializeField] private MainMenuEmojiVisual[] emojiVisuals = new MainMenuEmojiVisual[1];

        [Header("Emoji Generation")]
        [SerializeField] private RuntimeAnimatorController[] emojiAnimatorControllers = Array.Empty<RuntimeAnimatorController>();
        [SerializeField, Range(0f, 90f)] private float rotationRange = 15f;
        
        [Header("Back Button")]
        [SerializeField] private RectTransform backButtonRect;
        
        /// <summary>
        /// Linear open progress from 0 to 1; the borders receive it after it passes through
        /// openMotionCurve.
        /// </summary>
        private float openWeightT = 1;
        private float currentRotation;
        private float targetRotation;
        /// <summary>
        /// Linear progress of the rotation step, shaped by rotationCurve in SetRotationT.
        /// </summary>
        private float rotationT;
        private bool isClosing;
        /// <summary>
        /// Time spent in the two hold phases. It counts up to holdTime and then to holdTime×2, and
        /// is reset to 0 while the borders are still closing or when no transition is pending.
        /// </summary>
        private float timeReady;
        
        public float OpenWeightT => Mathf.Clamp01(openWeightT);
        private EmojiValues[] emojiValuesArray = Array.Empty<EmojiValues>();
        
        private CanvasGroup canvasGroup;

        [SerializeField] private UnityEngine.Sprite[] editorEmojiPreviews = new Sprite[7];

        private void Awake()
        {
            // Emoji values must exist before the first LateUpdate. The fallback layout is applied
            // so the borders have a valid state before any panel change.
            GenerateEmojiValues();
            SetOpenWeightT(1f, false);
            canvasGroup = GetComponent<CanvasGroup>();
            panelGroup.ItemChanged += PanelGroupOnItemChanged;
            borders.ImmediatelyCopyLayout(fallbackLayout);
        }

        private void Update()
        {
            MainMenuPanel newPanel = panelGroup.GetPanel(panelGroup.TransitionTarget);
            MainMenuBorders.Layout currentLayout = borders.BorderLayout;
            // If GetPanel finds no panel for the target, the current panel's layout is used as the
            // target.
            MainMenuBorders.Layout targetLayout = newPanel == null ? panelGroup.CurrentItem.Layout : newPanel.Layout;

            void MoveOpenWeightToValue(float target, bool isClosingValue)
            {
                // One full 0..1 sweep takes openMotionDuration; at 0.75 s and 60 fps that is about
                // 0.022 per frame.
                float nextValue = Mathf.MoveTowards(openWeightT, target, Time.deltaTime / openMotionDuration);
                SetOpenWeightT(nextValue, isClosingValue);
            }

            void MoveRotationToValue(float target)
            {
                SetRotationT(Mathf.MoveTowards(rotationT, target, Time.deltaTime / rotationDuration));
            }

            void MoveCountToValue()
            {
                float nextValue = currentLayout.InnerTileCount.ExponentialDecay(targetLayout.InnerTileCount, 10f, Time.deltaTime);
                currentLayout.SetCountToValue(nextValue);
            }
            
            // Both are re-read every frame, so each SetRotationT call lerps from the rotation
            // already reached toward the target.
            currentRotation = currentLayout.Rotation;
            targetRotation = targetLayout.Rotation;

            if (panelGroup.TransitionTarget == null)
            {
                timeReady = 0;
                SetRotationT(0f);
                MoveOpenWeightToValue(1f, false);
                // Input is allowed only once the curved open weight passes 0.8.
                canvasGroup.interactable = borders.OpenWeight > 0.8;
                return;
            }

            canvasGroup.interactable = false;
            MoveOpenWeightToValue(0f, true);
            // Phases while a target is set, in order: until nearly closed (above 0.01), the
            // rotation and hold timer stay reset. Then comes a hold of holdTime, then rotation if
            // the angles differ by more than 0.1°, then a hold until holdTime×2, and finally the
            // commit.
            if (openWeightT > 0.01f)
            {
                SetRotationT(0f);
                timeReady = 0;
            }
            else if (timeReady < holdTime)
            {
                MoveCountToValue();
                timeReady = Mathf.MoveTowards(timeReady, holdTime, Time.deltaTime);
            }
            else if (rotationT < 1f && Mathf.Abs(targetRotation - currentRotation) > 0.1f)
            {
                MoveCountToValue();
                MoveRotationToValue(1f);
            }
            else if (timeReady < holdTime * 2)
            {
                MoveCountToValue();
                timeReady = Mathf.MoveTowards(timeReady, holdTime*2, Time.deltaTime);
            }
            else
            {
                // Snaps the tile count to the target so no remainder from the decay is left before
                // the panel switch.
                currentLayout.SetCountToValue(targetLayout.InnerTileCount);
                panelGroup.SetPanelImmediately(panelGroup.TransitionTarget);
            }
        }
        
        private void LateUpdate()
        {

            // Emoji appear only over the top 40% of openWeightT: 0.6 maps to 0 and 1.0 to 1, and
            // 0.8 gives 0.5 before the curve.
            float emojiAppearWeight = Mathf.Clamp01(Evaluate(openMotionCurve, (openWeightT - 0.6f )*2.5f));
            float emojiDisappearWeight = 1 - emojiAppearWeight;
            for (int i = 0; i < emojiVisuals.Length; i++)
            {
                MainMenuEmojiVisual visual = emojiVisuals[i];
                MainMenuEmojiLocation location = panelGroup.CurrentItem == null ? null : panelGroup.CurrentItem.GetEmojiAtIndex(i);
                // Locations sharing a UniqueIndex read the same entry, so they share animator,
                // rotation and visibility roll. If InBounds rejects the index, values stays null
                // and the visual is hidden.
                EmojiValues values = location != null && location.UniqueIndex.InBounds(emojiValuesArray) 
                    ? emojiValuesArray[location.UniqueIndex] : null;
                
                if (location == null || values == null)
                {
                    visual.SetVisible(false);
                    continue;
                }
                
                // Squaring the weight keeps emoji faint until late in the opening.
                visual.SetAlpha(emojiAppearWeight * emojiAppearWeight);
                visual.SetAnimator(values.animatorController);
                // The roll lies in [0,1), so Probability 1 always shows the emoji and 0 shows it
                // only on a roll of exactly 0.
                visual.SetVisible(values.visibilityRoll <= location.Probability);
                visual.SetPosition(location.RectTransform.anchoredPosition,
                    values.rotation, isClosing ? emojiDisappearWeight * 16 : emojiDisappearWeight * 64);
                visual.SetScaleFactor(location.ScaleFactor);
                visual.SetAudioParameter(values.index);
            }

            bool showBackButton = panelGroup.CurrentItem != null && panelGroup.CurrentItem.ShowBackButton;
            float yPosition = panelGroup.CurrentItem != null ? panelGroup.CurrentItem.BackButtonPosition : 0;

            // The back button slides from x = −192 to 0 with the appear weight, and stays at −192
            // when the panel hides it or while UI focus is held.
            backButtonRect.anchoredPosition = Vector2.Lerp( new Vector2(-192.0f, yPosition), new Vector2(0, yPosition),
                (showBackButton && !UIFunctions.IsFocused) ? emojiAppearWeight : 0);
        }

        /// <summary>
        /// Preview-only path: every present location is shown at full alpha with no rotation, using
        /// a random preview sprite picked on each call.
        /// </summary>
        public void EditorOnlySetEmojiImmediately(MainMenuPanel menuPanel)
        {
            for (int i = 0; i < emojiVisuals.Length; i++)
            {
                MainMenuEmojiVisual visual = emojiVisuals[i];
                MainMenuEmojiLocation location = menuPanel == null ? null : menuPanel.GetEmojiAtIndex(i);
                
                if (location == null)
                {
                    visual.SetVisible(false);
                    continue;
                }
                
                visual.SetAlpha(1);
                visual.SetVisible(true);
                visual.SetPosition(location.RectTransform.anchoredPosition, 0f, 0f);
                visual.SetSpriteImmediately(editorEmojiPreviews[UnityEngine.Random.Range(0, editorEmojiPreviews.Length)]);
                visual.SetScaleFactor(location.ScaleFactor);
            }
        }
        
        private void SetOpenWeightT(float value, bool isClosingValue)
        {
            // isClosing is stored so LateUpdate can choose the smaller offset factor.
            isClosing = isClosingValue;
            openWeightT = Mathf.Clamp01(value);
            borders.SetOpenWeight(Evaluate(openMotionCurve, openWeightT));
        }

        private void SetRotationT(float value)
        {
            rotationT = Mathf.Clamp01(value);
            float time = Evaluate(rotationCurve, rotationT);
            borders.BorderLayout.SetRotationToValue(Mathf.Lerp(currentRotation, targetRotation, time));
        }

        /// <summary>
        /// t is clamped and then spread over the curve's full length as given by
        /// CalculateCurveDuration, so curves whose keys run past 1 are still covered.
        /// </summary>
        private float Evaluate(AnimationCurve curve, float t)
        {
            return curve.Evaluate(Mathf.Clamp01(t) * curve.CalculateCurveDuration());
        }

        private void PanelGroupOnItemChanged(MainMenuPanel panel)
        {
            try
            {
                // Exceptions are logged here rather than passed back to whoever raised
                // ItemChanged.
                if (panel == null) return;
                borders.ImmediatelyCopyLayout(panel.Layout);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        private class EmojiValues
        {
            public readonly RuntimeAnimatorController animatorController;
            public readonly float rotation;
            public readonly float visibilityRoll;
            public readonly int index;

            public EmojiValues(RuntimeAnimatorController animatorController, float rotation, float visibilityRoll, int index)
            {
                this.animatorController = animatorController;
                this.rotation = rotation;
                this.visibilityRoll = visibilityRoll;
                this.index = index;
            }
        }

        /// <summary>
        /// Creates one entry per animator controller, with a rotation from
        /// NextRange(±rotationRange) and a visibility roll. Every slot is then swapped with a
        /// randomly chosen slot, so which controller sits at a given UniqueIndex is randomized
        /// while index keeps the controller's original position.
        /// </summary>
        private void GenerateEmojiValues()
        {
            System.Random random = new System.Random(SaveRandomizer.IdentifyHash(SaveRandomizerHashes.HardwareHash, "menu_emoji"));
            
            emojiValuesArray = new EmojiValues[emojiAnimatorControllers.Length];
            for (int i = 0; i < emojiValuesArray.Length; i++)
            {
                emojiValuesArray[i] = new EmojiValues(
                    emojiAnimatorControllers[i],
                    random.NextRange(-rotationRange, rotationRange),
                    (float) random.NextDouble(),
                    i);
            }
            for (int i = 0; i < emojiValuesArray.Length; i++)
            {
                int randomIndex = random.Next(emojiValuesArray.Length);
                (emojiValuesArray[i], emojiValuesArray[randomIndex]) = (emojiValuesArray[randomIndex], emojiValuesArray[i]);
            }
        }
    }
}
