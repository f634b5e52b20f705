/*
 * Shows one supporter content item, an image or a looping video, and lets the user step through
 * its collection. ViewItem resets every output, sizes the output box from the content's aspect,
 * and starts the ViewVideo coroutine for videos. It plays the opening animation only when the
 * window is not already open. Each frame, Update spins the loading icon and fades the video
 * controls. It also eases the description and output focus weights toward the current FocusTarget
 * and turns them into rect sizes, positions and draw order. It then handles at most one input
 * action.
 */
using System;
using System.Collections;
using DG.Tweening;
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public sealed class SupporterContentWindow : MonoBehaviour
    {
        /// <summary>
        /// Reference ratio for the output box: images up to this ratio are limited by height, wider
        /// ones by MaxOutputWidth (810 × 16 / 9 = 1440 with defaults).
        /// </summary>
        private const float WidescreenRatio = 16.0f / 9.0f;
        /// <summary>
        /// Seconds moved per seek step; the seek button repeats, but a new step is accepted only
        /// after the previous seek completes.
        /// </summary>
        private const float VideoSeekDistanceSeconds = 2.5f;

        private const int SeekAction = 34;
        private const int TogglePlaybackAction = 36;
        private const int BackAction = 37;
        private const int NextAction = 38;
        private const int PreviousAction = 39;
        private const int ToggleDescriptionAction = 40;
        private const int ToggleOutputAction = 41;
        
        [SerializeField, Required] private RectTransform outputsTransform;
        [SerializeField, Required] private Image imageOutput;
        [SerializeField, Required] private AspectRatioFitter imageOutputFitter;
        [SerializeField, Required] private AspectRatioCalculator imageOutputCalculator;
        [HeaderAttribute("Outputs")]
        [SerializeField] private float outputHeight = 810f;
        [SerializeField] private float outputsVerticalOffset = 100f;
        
        // Transition Focus
        [SerializeField] private float outputFocusTime = .2f;
        [SerializeField] private Ease outputFocusEase = Ease.InOutCubic;

        [SerializeField, Required] private RawImage rawImageOutput;
        [SerializeField, Required] private AspectRatioFitter aspectRatioFitter;

        [SerializeField, Required] private GameObject leftArrow;
        [SerializeField, Required] private GameObject rightArrow;
        
        [HeaderAttribute("Description")]
        [SerializeField, Required] private TMP_Text descriptionTextMesh;
        [SerializeField, Required] private Image descriptionFocusBackgroundImage;
        
        /// <summary>
        /// Description height when the output uses the full outputHeight; SetOutputSize adds any
        /// height the output leaves unused.
        /// </summary>
        [SerializeField] private float descriptionUnfocusedHeight = 164;
        [SerializeField] private Color descriptionFocusColor = Color.black;

        // Transition Focus
        [SerializeField, Min(.01f)] private float descriptionFocusTime = .2f;
        [SerializeField] private Ease descriptionFocusEase = Ease.InOutCubic;
        
        [HeaderAttribute("Loading Image")]
        [SerializeField, Required] private Image loadingImage;
        [SerializeField] private float loadingSpinOffset = 45f;
        [SerializeField] private float loadingSpinRate = 1;
        [SerializeField] private Ease loadingSpinEase = Ease.InOutSine;
        
        [HeaderAttribute("Video Interface")]
        [SerializeField, Required] private CanvasGroup videoInterface;
        [SerializeField, Required] private Image pausedIconImage;
        [SerializeField, Required] private TMP_Text videoTimeElapsedTextMesh;
        [SerializeField, Required] private TMP_Text videoClipLengthTextMesh;
        [SerializeField, Required] private Image videoProgressFillImage;
        [SerializeField] private float videoInterfaceDuration = 2;

        [HeaderAttribute("Components")]
        [SerializeField, Required] private VideoPlayer videoPlayer;
        [SerializeField, Required] private SupporterContentWindowAnimator supporterAnimator;
        
        [HeaderAttribute("Sorting")]
        [SerializeField, Required] private RectTransform outputSortTransform;
        [SerializeField, Required] private RectTransform descriptionSortTransform;

        /// <summary>
        /// Null content leaves every output hidden; a null collection disables previous and next
        /// navigation.
        /// </summary>
        [CanBeNull] private SupporterContent currentContent;
        [CanBeNull] private SupporterContentCollection currentCollection;
        private int currentIndex;
        
        private Player player;
        /// <summary>
        /// Render texture the video player draws into, replaced for each video after the old one is
        /// released.
        /// </summary>
        private RenderTexture videoTexture;
        /// <summary>
        /// The root canvas's size is the size the output grows to when fully focused.
        /// </summary>
        private RectTransform canvasRect;

        private bool isOpen;
        /// <summary>
        /// Seconds left before the video controls hide; the alpha fades over the last half second.
        /// </summary>
        private float videoInterfaceTimer;
        /// <summary>
        /// True from a seek request until the player's seekCompleted callback; it blocks further
        /// seeks and drives the dimming in UpdateSeekingVisuals.
        /// </summary>
        private bool isSeeking;

        /// <summary>
        /// Added on top of the computed output position on every layout update.
        /// </summary>
        public Vector2 OutputOffset { get; set; }
        private float MaxOutputWidth => outputHeight * WidescreenRatio;
        
        private bool HasPreviousItem => currentCollection != null && currentCollection.Contents.InBounds(currentIndex - 1);
        private bool HasNextItem => currentCollection != null && currentCollection.Contents.InBounds(currentIndex + 1);
        
        private enum FocusTarget
        {
            None,
            Description,
            Output
        }

        private FocusTarget focusTarget;

        /// <summary>
        /// Weights run from 0 to 1 toward the FocusTarget, and the layout methods ease them before
        /// use. descriptionHeight and descriptionPosition hold the unfocused layout computed in
        /// SetOutputSize.
        /// </summary>
        private float descriptionFocusWeight;
        private float descriptionHeight;
        private float descriptionPosition;

        private float outputFocusWeight;
        public float OutputFocusWeight => Mathf.Clamp01(outputFocusWeight);
        private Vector2 outputSize;

        private void Awake()
        {
            player = ReInput.players.GetPlayer(0);
            videoPlayer.seekCompleted += VideoPlayerOnSeekCompleted;

            // The canvas is taken from the hierarchy root rather than a serialized field.
            canvasRect = transform.root.GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            UIFunctions.AddFocus(this);
            // Focus is reset instantly and the layout applied at once, so the window never opens
            // in a half-focused state left over from the last time it was shown.
            focusTarget = FocusTarget.None;
            descriptionFocusWeight = 0;
            outputFocusWeight = 0;
            UpdateDescriptionOutput();
            UpdateOutputRect();
            UpdateRectSorting();
        }

        private void OnDisable()
        {
            UIFunctions.RemoveFocus(this);
            // Stopping here means a hidden window never keeps playing audio or decoding frames.
            videoPlayer.Stop();
        }

        /// <summary>
        /// Input runs last, so a focus toggle starts moving the weights on the next frame.
        /// </summary>
        private void Update()
        {
            UpdateLoadingTween();
            UpdateVideoInterface();
            UpdateSeekingVisuals();
            UpdateFocusWeights();
            EvaluateInputs();
            return;

            void UpdateLoadingTween()
            {
                float tValue = MathExtensions.GetTValue(Time.timeSinceLevelLoad, loadingSpinRate);
                // Each period the icon turns one full clockwise circle, from the offset to the
                // offset minus 360 degrees, with the chosen ease.
                float easedValue = DOVirtual.EasedValue(0 + loadingSpinOffset, -360 + loadingSpinOffset, tValue, loadingSpinEase);
                loadingImage.rectTransform.localRotation = Quaternion.Euler(0, 0, easedValue);
            }

            void UpdateVideoInterface()
            {
                // Covers images and videos that are still preparing, keeping the controls hidden.
                if (!videoPlayer.isPrepared)
                {
                    ShowVideoInterface(false);
                    return;
                }
                
                // && binds tighter than ||, so the controls stay fully shown while paused, or
                // while the mouse moved more than 50 units this frame.
                bool cursorShown = videoPlayer.isPrepared && videoPlayer.isPaused || (ReInput.controllers.Mouse != null && ReInput.controllers.Mouse.screenPositionDelta.magnitude > 50);
                if (cursorShown)
                {
                    ShowVideoInterface(true);
                }
                else
                {
                    SetVideoInterfaceTimer(Mathf.MoveTowards(videoInterfaceTimer, 0.0f, Time.deltaTime));
                }

                if (videoInterfaceTimer > 0)
                {
                    // Progress and elapsed time are refreshed only while the controls are at least
                    // partly visible.
                    videoProgressFillImage.fillAmount = Mathf.Clamp01((float)videoPlayer.time / (float)videoPlayer.clip.length);
                    videoTimeElapsedTextMesh.text = GetVideoTimeString(videoPlayer.time);
                }
            }

            void UpdateSeekingVisuals()
            {
                if (isSeeking)
                {
                    // While a seek is pending, the spinner fades in and the frame dims toward
                    // gray; VideoPlayerOnSeekCompleted restores both.
                    loadingImage.color = Vector4.MoveTowards(loadingImage.color, Color.white, Time.deltaTime * 10);
                    rawImageOutput.color = Vector4.MoveTowards(rawImageOutput.color, Color.gray, Time.deltaTime * 5);
                }
            }

            void UpdateFocusWeights()
            {
                // Dividing by the transition time makes a full 0 to 1 change take that many
                // seconds. descriptionFocusTime has a 0.01 minimum so the divisor cannot be zero.
                descriptionFocusWeight = Mathf.MoveTowards(descriptionFocusWeight, focusTarget == FocusTarget.Description ? 1 : 0, Time.deltaTime / descriptionFocusTime);
                outputFocusWeight = Mathf.MoveTowards(outputFocusWeight, focusTarget == FocusTarget.Output ? 1 : 0, Time.deltaTime / outputFocusTime);
                UpdateOutputRect();
                UpdateDescriptionOutput();
                UpdateRectSorting();
            }

            void EvaluateInputs()
            {
                // The else-if chain handles one action per frame in this priority. Back first
                // clears any focus and only closes the window when nothing is focused.
                if (player.GetButtonDown(BackAction))
                {
                    if (focusTarget != FocusTarget.None)
                    {
                        focusTarget = FocusTarget.None;
                    }
                    else
                    {
                        CloseWindow();
                    }
                }
                else if (player.GetButtonRepeating(NextAction))
                {
                    NavigateToNext();
                }
                else if (player.GetButtonRepeating(PreviousAction))
                {
                    NavigateToPrevious();
                }
                else if (player.GetButtonDown(TogglePlaybackAction))
                {
                    TogglePlaybackState();
                }
                else if (player.GetNegativeButtonRepeating(SeekAction))
                {
                    SeekVideo(-VideoSeekDistanceSeconds);
                }
                else if (player.GetButtonRepeating(SeekAction))
                {
                    SeekVideo(VideoSeekDistanceSeconds);
                }
                else if (player.GetButtonDown(ToggleDescriptionAction))
                {
                    ToggleDescriptionFocus();
                }
                else if (player.GetButtonDown(ToggleOutputAction))
                {
                    ToggleOutputFocus();
                }
            }
        }
        
        public void CloseWindow()
        {
            // The guard stops repeated back presses from restarting the closing animation.
            if (!isOpen) return;
            isOpen = false;
            supporterAnimator.PlayAnimation(SupporterContentWindowAnimator.Animation.Closing);
        }

        public void OnOutputClicked()
        {
            // While the image output is visible, including a video's loading preview, a click
            // toggles focus. Otherwise it toggles playback, which does nothing until the video is
            // prepared.
            if (imageOutput.enabled)
            {
                ToggleOutputFocus();
            }
            else
            {
                TogglePlaybackState();
            }
        }

        public void NavigateToPrevious()
        {
            if (currentCollection == null || !HasPreviousItem) return;
            ViewCollection(currentCollection, currentIndex - 1);
            // The content is swapped before the move animation starts.
            supporterAnimator.PlayAnimation(SupporterContentWindowAnimator.Animation.MoveToPrevious);
        }

        public void NavigateToNext()
        {
            if (currentCollection == null || !HasNextItem) return;
            ViewCollection(currentCollection, currentIndex + 1);
            supporterAnimator.PlayAnimation(SupporterContentWindowAnimator.Animation.MoveToNext);
        }

        public void ViewCollection([NotNull] SupporterContentCollection collection, int index = 0)
        {
            try
            {
                // An out-of-range index that raises IndexOutOfRangeException is logged and shown
                // as empty content. The collection and index are kept so navigation still works
                // from there.
                ViewItem(collection.Contents[index], collection, index);
            }
            catch (IndexOutOfRangeException)
            {
                Debug.LogError("Tried to view an out of bounds supporter content in collection");
                ViewItem(null, collection, index);
            }
        }

        public void ViewItem([CanBeNull] SupporterContent content, [CanBeNull] SupporterContentCollection collection = null, int index = 0)
        {
            // Cancels a pending ViewVideo so an earlier video cannot start playing or re-enable
            // its outputs after the content changes.
            StopAllCoroutines();
            
            currentContent = content;
            currentCollection = collection;
            currentIndex = index;
            
            // Every output starts hidden and reset; the switch below re-enables only the one
            // matching the content type.
            imageOutput.enabled = false;
            imageOutput.color = Color.white;
            rawImageOutput.enabled = false;
            loadingImage.enabled = false;
            pausedIconImage.enabled = false;
            isSeeking = false;
            
            videoPlayer.Stop();
            ShowVideoInterface(false);

            leftArrow.SetActive(HasPreviousItem);
            rightArrow.SetActive(HasNextItem);
            
            void SetOutputSize(Vector2 size)
            {
                outputSize = size;
                // The description takes whatever height the output leaves free, and its centre
                // sits 24 units below the output. Example with a 1:1 image: size 810 × 810, height
                // 164 + 0 = 164, position 100 - 405 - 82 - 24 = -411.
                descriptionHeight = descriptionUnfocusedHeight + (outputHeight - size.y);
                descriptionPosition = outputsVerticalOffset - size.y / 2.0f - descriptionHeight / 2.0f - 24.0f;
                UpdateDescriptionOutput();
                UpdateOutputRect();
                UpdateRectSorting();
            }

            // Unity's object check also treats a destroyed asset as false. A null item keeps the
            // previous description text.
            if (content)
            {
                descriptionTextMesh.text = content.Description;
            }

            // Null or other content types leave outputSize and the description layout as they
            // were.
            switch (content)
            {
                case SupporterImage supporterImage:
                    imageOutput.enabled = true;
                    SetImageOutput(supporterImage.ImageContent, AspectRatioFitter.AspectMode.FitInParent);

                    Rect imageRect = supporterImage.ImageContent.rect;
                    float imageRatio = imageRect.width / imageRect.height;
                    // Example: a 4:3 image (1.333 ≤ 1.778) gets 810 × 1.333 = 1080 by 810.
                    if (imageRatio <= WidescreenRatio)
                    {
                        SetOutputSize(new Vector2(outputHeight * imageRatio, outputHeight));
                    }
                    else
                    {
                        // Example: a 21:9 image (2.333) gives scale 1.3125, so the box is 1440 by
                        // 810 / 1.3125 ≈ 617.
                        float scale = imageRatio / WidescreenRatio;
                        SetOutputSize(new Vector2(MaxOutputWidth, outputHeight / scale));
                    }
                    break;
                case SupporterVideo supporterVideo:
                {
                    // Videos always get the full 16:9 box, and the aspect fitter in ViewVideo fits
                    // the clip inside it.
                    SetOutputSize(new Vector2(MaxOutputWidth, outputHeight));
                    StartCoroutine(ViewVideo(supporterVideo));
                    break;
                }
                default:
                    break;
            }

            // Later calls while open, such as navigation, just swap content without replaying the
            // opening animation.
            if (!isOpen)
            {
                isOpen = true;
                supporterAnimator.PlayAnimation(SupporterContentWindowAnimator.Animation.Opening);
            }

            if (collection != null)
            {
                // The seen mark uses the collection's save key, so it is recorded per collection,
                // not per item, on every view.
                MetaSaveFile.Current.MarkExtraAsSeen(collection.SaveKey);
            }
        }

        /// <summary>
        /// Shows the dimmed loading preview and spinner, builds a render texture sized to the clip,
        /// and prepares the player. It waits up to three seconds for preparation, then calls Play
        /// regardless and swaps to the raw video output.
        /// </summary>
        private IEnumerator ViewVideo(SupporterVideo supporterVideo)
        {
            rawImageOutput.enabled = false;
            imageOutput.enabled = true;
            SetImageOutput(supporterVideo.LoadingPreview, AspectRatioFitter.AspectMode.EnvelopeParent);
            imageOutput.color = new Color(.3f, .3f, .3f, 1);
            loadingImage.enabled = true;
            loadingImage.color = Color.clear;
            videoPlayer.Stop();

            VideoClip supporterVideoVideoContent = supporterVideo.VideoContent;
            videoPlayer.clip = supporterVideoVideoContent;
            videoPlayer.isLooping = true;
            if (videoTexture != null)
            {
                videoTexture.Release();
                videoTexture = null;
            }

            // The texture matches the clip's pixel size, and the fitter below scales it to the
            // output box.
            videoTexture = new RenderTexture((int)supporterVideoVideoContent.width, (int)supporterVideoVideoContent.height, 0);
            rawImageOutput.texture = videoTexture;
            videoPlayer.targetTexture = videoTexture;
            // The clamp keeps the ratio finite and non-zero if a clip reports a zero width or
            // height.
            aspectRatioFitter.aspectRatio = Mathf.Clamp((float)supporterVideoVideoContent.width / supporterVideoVideoContent.height, .001f, 1000);
            aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // A zero sizeDelta leaves the fitter alone to decide the size inside its parent.
            aspectRatioFitter.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            videoPlayer.Prepare();
            videoTimeElapsedTextMesh.text = GetVideoTimeString(0);
            videoClipLengthTextMesh.text = GetVideoTimeString(supporterVideoVideoContent.length);
            
            for (float t = 0.0f; t < 3 && !videoPlayer.isPrepared; t += Time.deltaTime)
            {
                // The spinner fades in over the first 0.2 seconds (t × 5 reaches 1).
                loadingImage.color = Color.Lerp(Color.clear, Color.white, Mathf.Clamp01(t * 5));
                yield return null;
            }
            videoPlayer.Play();
            rawImageOutput.enabled = true;
            imageOutput.enabled = false;
            imageOutput.color = Color.white;
            loadingImage.enabled = false;
        }

        private void TogglePlaybackState()
        {
            if (!videoPlayer.isPrepared) return;
            if (videoPlayer.isPaused)
            {
                videoPlayer.Play();
                pausedIconImage.enabled = false;
            }
            else
            {
                videoPlayer.Pause();
                pausedIconImage.enabled = true;
            }
        }

        private void SeekVideo(float distance)
        {
            // Pausing during a seek lets seekCompleted decide whether to resume, based on the
            // paused icon.
            if (!videoPlayer.isPrepared || isSeeking) return;
            videoPlayer.Pause();
            
            // Handle repeating and looping seek
            double length = videoPlayer.clip.length;
            double seek = videoPlayer.time + distance;
            // Forward seeks past the end wrap around. With length 10 and time 9, +2.5 gives 11.5 %
            // 10 = 1.5. Backward seeks do not wrap: with time 1, -2.5 gives -1.5, which % keeps
            // negative, and the clamp turns it into 0.
            double distanced = Math.Min(seek, seek % length);
            videoPlayer.time = Math.Clamp(distanced, 0, length);
            
            loadingImage.color = Color.white;
            loadingImage.enabled = true;
            ShowVideoInterface(true);
            
            // Fade image out on first seek
            if (!isSeeking)
            {
                // Starting the spinner clear lets UpdateSeekingVisuals fade it in each frame.
                loadingImage.color = Color.clear;
                isSeeking = true;
            }
        }

        private void VideoPlayerOnSeekCompleted(VideoPlayer source)
        {
            isSeeking = false;
            rawImageOutput.color = Color.white;
            loadingImage.enabled = false;
            // The paused icon records whether the user paused, so playback resumes only if they
            // had not.
            if (!pausedIconImage.enabled)
            {
                videoPlayer.Play();
            }
            ShowVideoInterface(true);
        }
        
        private void ShowVideoInterface(bool value)
        {
            SetVideoInterfaceTimer(value ? videoInterfaceDuration : 0);
        }

        private void SetVideoInterfaceTimer(float value)
        {
            videoInterfaceTimer = value;
            // Example: a timer of 0.25 gives alpha 0.5; any timer of 0.5 or more is fully opaque.
            videoInterface.alpha = Mathf.Clamp01(videoInterfaceTimer * 2);
        }

        private string GetVideoTimeString(double value)
        {
            // mm is the minutes component of the TimeSpan, so hours are not shown.
            return TimeSpan.FromSeconds(value).ToString("mm\\:ss");
        }

        private void SetImageOutput(Sprite sprite, AspectRatioFitter.AspectMode aspectMode)
        {
            imageOutput.sprite = sprite;
            imageOutputFitter.aspectMode = aspectMode;
            // Called after the sprite and mode are set so the calculator sees the new sprite.
            imageOutputCalculator.RecalculateAspect();
        }

        private void UpdateDescriptionOutput()
        {
            // One eased weight drives colour, height and position together, so all three move in
            // step.
            float easedFocusWeight = DOVirtual.EasedValue(0, 1, descriptionFocusWeight, descriptionFocusEase);
            descriptionFocusBackgroundImage.color = Color.Lerp(Color.clear, descriptionFocusColor, easedFocusWeight);
            // The dark background catches clicks only while the description is the focus target.
            descriptionFocusBackgroundImage.raycastTarget = focusTarget == FocusTarget.Description;
            
            // When fully focused the box takes the text's preferred height and moves to the centre
            // (position 0), so the whole description shows.
            float height = Mathf.Lerp(descriptionHeight, descriptionTextMesh.preferredHeight, easedFocusWeight);
            RectTransform descriptionRect = descriptionTextMesh.rectTransform;
            descriptionRect.sizeDelta = new Vector2(
                descriptionRect.sizeDelta.x,
                height
            );
            
            float position = Mathf.Lerp(descriptionPosition, 0, easedFocusWeight);
            descriptionRect.anchoredPosition = new Vector2(
                0,
                position
            );
        }

        private void UpdateOutputRect()
        {
            float easedOutputWeight = DOVirtual.EasedValue(0, 1, outputFocusWeight, outputFocusEase);
            // Focus moves the output from the vertical offset to the centre and grows it from
            // outputSize to the full canvas size.
            outputsTransform.anchoredPosition = new Vector2(0.0f, Mathf.Lerp(outputsVerticalOffset, 0.0f, easedOutputWeight)) + OutputOffset;
            outputsTransform.sizeDelta = Vector2.Lerp(outputSize, canvasRect.sizeDelta, easedOutputWeight);
        }

        private void UpdateRectSorting()
        {
            // Past 0.3 output weight the output is drawn above the description, so it covers the
            // description while it expands.
            if (outputFocusWeight > 0.3f)
            {
                outputSortTransform.SetAsLastSibling();
            }
            else
            {
                descriptionSortTransform.SetAsLastSibling();
            }
        }

        public void ToggleDescriptionFocus()
        {
            // Selecting a different target replaces the current one; selecting the same target
            // again returns to None.
            focusTarget = focusTarget == FocusTarget.Description ? FocusTarget.None : FocusTarget.Description;
        }

        public void ToggleOutputFocus()
        {
            focusTarget = focusTarget == FocusTarget.Output ? FocusTarget.None : FocusTarget.Output;
        }
    }
}
