/*
 * Controls how the dialogue box looks: visibility from three independent conditions, layout for
 * four styles, the two call-subject portraits, the option panel and the background color. The box
 * is shown (canvas alpha 1) only when Technical, Aesthetic and Unexpired are all true. OnLineRan
 * sets Technical and Unexpired, dialogue_set_visible sets Aesthetic, and expiring thresholds and
 * view_overlay clear Unexpired. SetStyle moves the box and reparents the text. RefreshCurrentStyle
 * sizes the box to the text height, never below minimumHeight, and repositions the options; Update
 * reruns it whenever the HUD rect changes size by a unit or more.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.UI;

    public partial class HUDDialogue {
        public class DialogueVisuals {
            /// <summary>
            /// Values index visibleState, so their order must match the array's initial values.
            /// </summary>
            public enum VisibleCondition {
                Technical,
                Aesthetic,
                Unexpired,
            }
            private readonly HUDDialogue hudDialogue;
            /// <summary>
            /// Technical starts hidden until a line runs; Aesthetic and Unexpired start shown.
            /// </summary>
            private readonly bool[] visibleState = { false, true, true };
            private bool isVisible;
            /// <summary>
            /// Size of the HUD rect at the last refresh, compared in Update.
            /// </summary>
            private Vector2 lastRectSize;
            /// <summary>
            /// Lower bound for the box height, set by dialogue_set_min_height and reset to 0 by
            /// ResetToDefaultState.
            /// </summary>
            private float minimumHeight;
            private readonly Color defaultBackgroundColor;
            public HUDDialogue.DialogueStyle CurrentStyle { get; private set; }
            public bool OptionsVisible { get; private set; }
            /// <summary>
            /// Option count at which RunOptions switches to two columns; set per style in SetStyle.
            /// </summary>
            public int OptionsMultiColumnThreshold { get; private set; }

            public DialogueVisuals(HUDDialogue hudDialogue) {
                this.hudDialogue = hudDialogue;
                
                // Captured once, so ResetToDefaultState can restore the background after
                // dialogue_set_background_color.
                defaultBackgroundColor = this.hudDialogue.standardOutputBackground.color;
                ResetToDefaultState();
            }
            
            // Methods
            public bool GetVisibleCondition(VisibleCondition condition) {
                // An out-of-range value is logged and reported as hidden.
                try {
                    return visibleState[(int)condition];
                } catch (IndexOutOfRangeException e) {
                    Debug.LogException(e);
                    return false;
                }
            }
            
            public void SetVisibleCondition(VisibleCondition condition, bool value) {
                try {
                    // Every change recomputes visibility at once.
                    visibleState[(int)condition] = value;
                    UpdateVisibleState();
                } catch (IndexOutOfRangeException e) {
                    Debug.LogException(e);
                }
            }
            
            /// <summary>
            /// Restores the box for a new or finished dialogue: Default style, no minimum height,
            /// hidden until the next line, both call subjects cleared with subject 0 primary, and
            /// the captured background color.
            /// </summary>
            public void ResetToDefaultState() {
                // Reset to standard dialogue
                SetStyle(HUDDialogue.DialogueStyle.Default);
                // Reset vertical size to the minimum
                SetMinimumHeight();
                // Hide dialogue until a line is shown
                SetVisibleCondition(VisibleCondition.Technical, false);
                // Show dialogue aesthetically
                SetVisibleCondition(VisibleCondition.Aesthetic, true);
                SetVisibleCondition(VisibleCondition.Unexpired, true);
                
                // Call subjects
                SetCallSubject(null, 0);
                SetCallSubject(null, 1);
                hudDialogue.callGroup.SetPrimarySubject(0, true);
                
                // Background color
                hudDialogue.standardOutputBackground.color = defaultBackgroundColor;
            }

            private void UpdateVisibleState() {
                // All three must hold; for example, Unexpired alone being false hides a box that
                // is otherwise shown.
                isVisible = visibleState[0] && visibleState[1] && visibleState[2];
                
                // While we turn off text while it is hidden, that is not enough to be considered no longer running dialogue.
                hudDialogue.outputCanvasGroup.alpha = isVisible ? 1 : 0;
            }

            public void SetBackgroundColor(Color color) {
                hudDialogue.standardOutputBackground.color = color;
            }
            
            /// <summary>
            /// Shrinks the box to its minimum height once the text is empty; the width delta of 0
            /// keeps it at the width between its anchors.
            /// </summary>
            public void ClearText() {
                var textMesh = hudDialogue.textMesh;
                var standardRect = hudDialogue.standardOutputRect;
                textMesh.text = string.Empty;
                standardRect.sizeDelta = new Vector2(0, Mathf.Max(minimumHeight, textMesh.preferredHeight));
            }

            /// <summary>
            /// A null controller resets the subject's components and hides it; any other controller
            /// is swapped in and the subject shown. Rebind and Update(0) run only on an active
            /// animator, applying the new controller's first frame right away.
            /// </summary>
            public void SetCallSubject([CanBeNull] RuntimeAnimatorController controller, int index) {
                HUDDialogueCallSubject callSubject = hudDialogue.callGroup.GetCallSubject(index);
                Animator animator = callSubject.Animator;
                
                if (controller != null) {
                    animator.runtimeAnimatorController = controller;
                } else {
                    callSubject.ResetComponents();
                }
                callSubject.gameObject.SetActive(controller != null);
                
                if (animator.gameObject.activeInHierarchy) {
                    animator.Rebind();
                    animator.Update(0);
                }
            }

            /// <summary>
            /// Only indices 0 and 1 exist.
            /// </summary>
            public static bool GetIsValidCallSubjectIndex(int index) => index is >= 0 and < 2;

            /// <summary>
            /// Shows or hides the options together with their input; OptionsVisible then blocks
            /// advancing and reveals the cursor.
            /// </summary>
            public void SetOptionCanvasState(bool value) {
                CanvasGroup canvasGroup = hudDialogue.optionCanvasGroup;
                canvasGroup.alpha = value ? 1 : 0;
                canvasGroup.interactable = value;
                canvasGroup.blocksRaycasts = value;
                foreach (HUDDialogueOptionButton optionButton in hudDialogue.optionButtons) optionButton.SetButtonInteractable(value);

                OptionsVisible = value;
            }

            /// <summary>
            /// Call style shows callOutput in place of the standard box and leaves the rect,
            /// typewriter and column threshold as they were. The other styles stretch the box
            /// horizontally at a vertical anchor of 0 (Default), 0.5 (Action) or 0.15
            /// (Information). An undefined style throws after CurrentStyle is set.
            /// </summary>
            public void SetStyle(HUDDialogue.DialogueStyle style) {
                CurrentStyle = style;
                
                // Set game objects
                bool isCallStyle = style == HUDDialogue.DialogueStyle.Call;
                hudDialogue.standardOutput.SetActive(!isCallStyle);
                hudDialogue.callOutput.SetActive(style == HUDDialogue.DialogueStyle.Call);
                
                // Set standard output rect
                void SetStandardOutputRect() {
                    RectTransform standardOutput = hudDialogue.standardOutputRect;
                    switch (style) {
                        case HUDDialogue.DialogueStyle.Default:
                            standardOutput.pivot = new Vector2(0.5f, 0);
                            standardOutput.anchorMin = new Vector2(0, 0);
                            standardOutput.anchorMax = new Vector2(1, 0);
                            standardOutput.anchoredPosition = Vector2.zero;
                            HUDDialogue.SetTypewriter(true);
                            // Default and Information switch to two columns from 4 options; Action
                            // does so from any single option.
                            OptionsMultiColumnThreshold = 4;
                            break;
                        case HUDDialogue.DialogueStyle.Action:
                            standardOutput.pivot = new Vector2(0.5f, 0.5f);
                            standardOutput.anchorMin = new Vector2(0, 0.5f);
                            standardOutput.anchorMax = new Vector2(1, 0.5f);
                            standardOutput.anchoredPosition = Vector2.zero;
                            HUDDialogue.SetTypewriter(false);
                            OptionsMultiColumnThreshold = 1;
                            break;
                        case HUDDialogue.DialogueStyle.Information:
                            standardOutput.pivot = new Vector2(0.5f, 0.15f);
                            standardOutput.anchorMin = new Vector2(0, 0.15f);
                            standardOutput.anchorMax = new Vector2(1, 0.15f);
                            standardOutput.anchoredPosition = Vector2.zero;
                            HUDDialogue.SetTypewriter(false);
                            OptionsMultiColumnThreshold = 4;
                            break;
                        case HUDDialogue.DialogueStyle.Call: break;
                        default: throw new ArgumentOutOfRangeException(nameof(style), style, null);
                    }
                }
                
                // Move the text object
                void MoveTextToStyle() {
                    bool callStyle = CurrentStyle == HUDDialogue.DialogueStyle.Call;
                    TMPro.TextMeshProUGUI textObj = hudDialogue.textMesh;
                    RectTransform textRect = textObj.rectTransform;
                    
                    // One text object serves both outputs and is moved between their containers.
                    textRect.SetParent(callStyle ? hudDialogue.callOutputTextContainer : hudDialogue.standardOutputTextContainer);
                    textRect.anchoredPosition = Vector2.zero;
                    textRect.sizeDelta = Vector2.zero;
                    textObj.lineSpacing = callStyle ? 15 : 0;
                    textObj.verticalAlignment = callStyle ? TMPro.VerticalAlignmentOptions.Top : TMPro.VerticalAlignmentOptions.Middle;
                    textObj.horizontalAlignment = callStyle ? TMPro.HorizontalAlignmentOptions.Left : TMPro.HorizontalAlignmentOptions.Center;
                    // Call text has a margin of 25 on every side; standard text keeps 225 on the
                    // left and right.
                    textObj.margin = callStyle ? new Vector4(25, 25, 25, 25) : new Vector4(225, 25, 225, 25);
                }
                
                // The rect is set first and then the text, so RefreshCurrentStyle measures the
                // text in its new parent.
                SetStandardOutputRect();
                MoveTextToStyle();
                RefreshCurrentStyle();
            }

            public void RefreshCurrentStyle() {
                TMPro.TextMeshProUGUI textMeshProUGUI = hudDialogue.textMesh;
                RectTransform textRect = textMeshProUGUI.rectTransform;

                // Height is the larger of the minimum and the text's preferred height: a minimum
                // of 200 with text of 120 gives 200, and text of 260 gives 260.
                hudDialogue.standardOutputRect.sizeDelta = new Vector2(0, Mathf.Max(minimumHeight, textMeshProUGUI.preferredHeight));
                UpdateOptionsLayout();
                
                // Mark the text layout to rebuild
                LayoutRebuilder.MarkLayoutForRebuild(textRect);
                // Stored so Update only refreshes again after the HUD is resized.
                lastRectSize = hudDialogue.rectTransform.rect.size;

                return;

                // Default raises the options by the box's current height from the bottom; Action
                // hangs them, top-pivoted, half the box height below the center; Information pins
                // them 16 units above the bottom; Call leaves them untouched.
                void UpdateOptionsLayout() {
                    RectTransform optionParentRect = hudDialogue.dialogueOptionParent;
                    RectTransform standardOutput = hudDialogue.standardOutputRect;
                    switch (CurrentStyle) {
                        case HUDDialogue.DialogueStyle.Default: {
                            optionParentRect.anchorMax = new Vector2(0.5f, 0);
                            optionParentRect.anchorMin = new Vector2(0.5f, 0);
                            optionParentRect.pivot = new Vector2(0.5f, 0);
                            optionParentRect.anchoredPosition = new Vector2(0, standardOutput.sizeDelta.y);
                            break;
                        }
                        case HUDDialogue.DialogueStyle.Action: {
                            optionParentRect.anchorMax = new Vector2(0.5f, 0.5f);
                            optionParentRect.anchorMin = new Vector2(0.5f, 0.5f);
                            optionParentRect.pivot = new Vector2(0.5f, 1);
                            optionParentRect.anchoredPosition = new Vector2(0, -standardOutput.sizeDelta.y / 2);
                            break;
                        }
                        case HUDDialogue.DialogueStyle.Information: {
                            optionParentRect.anchorMax = new Vector2(0.5f, 0);
                            optionParentRect.anchorMin = new Vector2(0.5f, 0);
                            optionParentRect.pivot = new Vector2(0.5f, 0);
                            optionParentRect.anchoredPosition = new Vector2(0, 16);
                            break;
                        }
                        case HUDDialogue.DialogueStyle.Call: break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }

            public void SetMinimumHeight(float value = 0) => minimumHeight = value;

            /// <summary>
            /// Resizes smaller than one unit are ignored.
            /// </summary>
            public void Update() {
                // If we've changed size at all we should refresh
                if (Vector2.Distance(lastRectSize, hudDialogue.rectTransform.rect.size) >= 1.0f) RefreshCurrentStyle();
            }
        }
    }
}
