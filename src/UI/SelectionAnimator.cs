/*
 * Animates a UI element's selected state. Each frame, a 0..1 value eases toward 1 when selected
 * and toward 0 when not. That value scales the TextAnimator effect strength and sets the local
 * scale of every non-null target RectTransform. Selection comes from the EventSystem's select and
 * deselect events, or from SetStateManually when controlManually is set.
 */
using DG.Tweening;
using Febucci.UI;
using NaughtyAttributes;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    public class SelectionAnimator : MonoBehaviour, ISelectHandler, IDeselectHandler
    {

        [BoxGroup("Mode")]
        [SerializeField]
        [Tooltip("When true, an external component will inform this component of selection state through SetStateManually()")]
        private bool controlManually = false;

        private bool IsSelected => controlManually ? isSelectedExplicitly : isSelectedAuto;        

        [BoxGroup("Values")]
        [SerializeField]
        [Range(0, 100)]
        private float textAnimatorStrength = 30;

        [BoxGroup("Values")]
        [SerializeField]
        private float selectedScaleFactor = 1.1f;

        [BoxGroup("Values")]
        [SerializeField]
        private float selectedScalePulseValue = 0.03f;

        [BoxGroup("Values")]
        [SerializeField]
        [Range(0.1f, 10)]
        private float selectedPulseTime = 2f;

        [BoxGroup("Values")]
        [SerializeField]
        [Range(0.1f, 2f)]
        private float selectedEaseTime = 0.5f;

        [BoxGroup("Targets")]
        [SerializeField]
        private TextAnimator textAnimator;

        [BoxGroup("Targets")]
        [SerializeField]
        private RectTransform[] selectedScaleTargets = new RectTransform[0];

        /// <summary>
        /// The sine is remapped to 0..1 with a period of selectedPulseTime seconds. It is scaled by
        /// the pulse amplitude and by selectedT, so a fully selected element pulses by up to 0.03
        /// on top of its scale.
        /// </summary>
        private float PulseValue => ((Mathf.Sin(2f * Mathf.PI * Time.timeSinceLevelLoad / selectedPulseTime) + 1) / 2f) * selectedScalePulseValue * selectedT;

        /// <summary>
        /// OutBack overshoots past 1 before settling, so selection briefly pops beyond the target
        /// scale.
        /// </summary>
        private float SelectedEasedT => DOVirtual.EasedValue(0, 1f, selectedT, Ease.OutBack);
        /// <summary>
        /// LerpUnclamped lets that overshoot carry the scale past selectedScaleFactor instead of
        /// clipping it.
        /// </summary>
        private Vector3 SelectedScaleFactor => Vector3.one * Mathf.LerpUnclamped(1, selectedScaleFactor + PulseValue, SelectedEasedT);

        private bool isSelectedAuto = false;
        private bool isSelectedExplicitly = false;

        private float selectedT = 0;

        private void OnEnable()
        {
            selectedT = 0;
            // Picks up a selection made while the component was disabled, since no OnSelect event
            // would have arrived.
            isSelectedAuto = EventSystem.current.currentSelectedGameObject == gameObject;
        }

        private void LateUpdate()
        {
            // Deselection runs 1.5 times faster. With a 0.5-second ease, selecting takes 0.5
            // seconds and deselecting about 0.33 seconds.
            float speedMul = IsSelected ? 1 : 1.5f;
            selectedT = Mathf.MoveTowards(selectedT, IsSelected ? 1 : 0, Time.deltaTime / selectedEaseTime * speedMul);

            if (textAnimator != null)
                textAnimator.effectIntensityMultiplier = textAnimatorStrength * selectedT;

            // Null entries in the array are skipped.
            foreach (var rectTransform in selectedScaleTargets.Where(rectTransform => rectTransform != null))
                rectTransform.localScale = SelectedScaleFactor;
        }

        public void OnSelect(BaseEventData eventData)
        {
            isSelectedAuto = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelectedAuto = false;
        }

        public void SetStateManually(bool isSelected)
        {
            isSelectedExplicitly = isSelected;
        }
    }
}
