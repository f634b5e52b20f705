/*
 * Adds slider-specific visuals on top of the base component visuals. While playing, the handle
 * background's alpha is smoothed toward a weight set by the pressed, selected or highlighted
 * state. The fill sprite is switched when the slider is selected.
 */
using DG.Tweening;
using LMirman.Utilities;
using LMirman.VespaIO.LLAPI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class SliderComponentVisuals : ComponentVisuals
    {
        [Header("Slider Properties")]
        [SerializeField] private Image handleBG;
        [SerializeField] private Image sliderFill;
        [SerializeField] private Sprite sliderSprite;
        [SerializeField] private Sprite sliderSelectedSprite;
        
        // Handle
        private float handleBGWeight = 0.0f;
        private float handleBGWeightVelocity = 0.0f;

        /// <summary>
        /// Checked in priority order: pressed wins over selected, and selected wins over
        /// highlighted.
        /// </summary>
        private float HandleWeight
        {
            get
            {
                if (pressed) return 0.2f;
                if (selected) return 0.1f;
                if (highlighted) return 0.05f;
                
                return 0.0f;
            }
        }

        public override void UpdateVisuals(bool isPressed, bool isHighlighted, bool forceSelected = false)
        {
            base.UpdateVisuals(isPressed, isHighlighted, forceSelected);

            // Runs only in play mode, where the smoothed state and sprites are meant to update.
            if (Application.isPlaying)
            {
                // Handle visuals
                handleBGWeight = MathExtensions.SmoothDamp(handleBGWeight, HandleWeight, ref handleBGWeightVelocity, 0.1f);
                Color handleBGColor = handleBG.color;
                handleBGColor.a = handleBGWeight;
                handleBG.color = handleBGColor;

                sliderFill.sprite = selected ? sliderSelectedSprite : sliderSprite;
            }
        }
    }
}
