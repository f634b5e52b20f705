/*
 * Animates a paper-style menu button. Each frame LateUpdate advances the required
 * PaperButtonLayout over a randomized duration and fades a selection image toward a target alpha.
 * Selection comes from the event system's select and deselect callbacks, and is checked again on
 * enable. Awake subscribes to the layout's play event so each play picks a new duration, and
 * OnDestroy removes that subscription.
 */
using System;
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(PaperButtonLayout))]
    [RequireComponent(typeof(Button))]
    public class PaperButton :
        MonoBehaviour,
        ISelectHandler, IDeselectHandler, IPointerEnterHandler
    {
        [Header("Timing"), SerializeField, Range(0.01f, 2f), Tooltip("The minimum amount of time it will take to animate the unfold")]
        private float timeToAnimateBase = 0.4f;

        [SerializeField, Range(0f, 0.5f), Tooltip("The maximum random amount of time to add to the base animation time")]
        private float timeToAnimateVariance = 0.1f;

        [Header("Values"), SerializeField, Range(0f, 1f), Tooltip("The alpha value for paper buttons which are not in the `selected` state")]
        private float deselectedAlpha;

        [Header("Components"), SerializeField, NaughtyAttributes.Required]
        private Image selectedImage;

        private PaperButtonLayout layout;
        private float timeToAnimate;

        private Button button;
        private bool isSelected; 
        private void Awake()
        {
            layout = GetComponent<PaperButtonLayout>();
            button = GetComponent<Button>();
            
            layout.Restart();

            layout.OnPlay += LayoutOnPlay;
        }

        private void OnDestroy()
        {
            layout.OnPlay -= LayoutOnPlay;
        }

        private void OnEnable()
        {
            RandomizeTimeToAnimate();
            
            // Select events may have fired while the button was disabled, so the selection is read
            // back from the event system here.
            isSelected = EventSystem.current.currentSelectedGameObject == this.gameObject;

            selectedImage.color = selectedImage.color.MoveTowardsAlpha(deselectedAlpha, 1f);
            layout.Restart();
        }

        private void OnDisable()
        {
            isSelected = false;

            layout.Restart();
        }

        private void LateUpdate()
        {
            // Taking the larger delta keeps the animation moving while time is paused: with
            // timeScale 0 the scaled delta is 0 but the unscaled one is not.
            float dt = Mathf.Max(Time.unscaledDeltaTime, Time.deltaTime);
            
            // Handle updating the layout
            layout.RunUpdate(dt, timeToAnimate);
            
            // Handle updating the selection
            float enabledTargetAlpha = Mathf.Clamp(layout.Progress * layout.Progress, deselectedAlpha, 1f);
            // The selected target is progress squared, never below deselectedAlpha: progress 0.5
            // gives 0.25, raised to 0.3 if deselectedAlpha is 0.3. The step is ten times the frame
            // delta.
            selectedImage.color = selectedImage.color.MoveTowardsAlpha(isSelected ? enabledTargetAlpha : deselectedAlpha, dt * 10f);
        }

        private void RandomizeTimeToAnimate()
        {
            // With the defaults this is 0.4 plus up to 0.1, so durations fall between 0.4 and 0.5
            // seconds.
            timeToAnimate = timeToAnimateBase + UnityEngine.Random.Range(0f, 1f) * timeToAnimateVariance;
        }

        public void OnSelect(BaseEventData eventData)
        {
            isSelected = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering takes the selection only once the layout is past 10 percent, so a button
            // that has barely begun unfolding is not selected by the pointer.
            if (layout.Progress > 0.1f)
            {
                button.Select();
            }
        }

        private void LayoutOnPlay()
        {
            RandomizeTimeToAnimate();
        }
    }
}
