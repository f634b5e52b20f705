/*
 * Lays out two border strips framing the menu content, with the rect geometry recomputed each
 * frame only while playing. A Layout holds the inner tile count, rotation and triangle pattern
 * height. An animator changes these piece by piece, or ImmediatelyCopyLayout copies a whole layout
 * and recomputes at once. UpdateRect sizes the sizer from tile counts, a 1920x1080 reference and
 * the open weight, then places the strips and triangle rects. It also rotates the sizer and opens
 * the content mask along the axis the borders cross.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [ExecuteInEditMode]
    public class MainMenuBorders : MonoBehaviour
    {
        /// <summary>
        /// One border arrangement; TotalTileCount is fixed at 7 per side whatever the serialized
        /// values are.
        /// </summary>
        [Serializable]
        public class Layout
        {
            [SerializeField] [Range(-7, 3)] [Tooltip("How many tiles should be inside the frame")]
            private float innerTileCount = 1;
            [SerializeField] [Range(-90, 90)] [Tooltip("The rotation of the borders, in degrees")] private float rotation;
            [SerializeField] [Range(0, 256)] [Tooltip("The height of the triangle pattern in pixels.")] private float trianglePatternHeight;
            public float InnerTileCount => innerTileCount;
            public float TotalTileCount => 7;
            public float Rotation => rotation;
            public float TrianglePatternHeight => trianglePatternHeight;

            public void SetValues(float innerCount, float rotValue, float triangleHeight)
            {
                trianglePatternHeight = triangleHeight;
                innerTileCount = innerCount;
                rotation = rotValue;
            }
            
            public void SetCountToValue(float innerCount) { innerTileCount = innerCount; }
            public void SetRotationToValue(float rotValue) { rotation = rotValue; }
            public void SetTriangleHeight(float heightValue) { trianglePatternHeight = heightValue; }
        }

        [Header("Components")]
        [SerializeField, Required] private RectTransform bordersSizer;
        [SerializeField, Required] private RectTransform topBordersRect;
        [SerializeField, Required] private RectTransform bottomBordersRect;
        [SerializeField, Required] private RectTransform contentMask;
        [SerializeField, Required] private RectTransform topTriangleRect;
        [SerializeField, Required] private RectTransform bottomTriangleRect;
        [SerializeField] private Layout borderLayout;
        
        [Header("Constant Values")]
        [SerializeField, Min(1f)] private float tileHeight = 153;
        [SerializeField] private float bordersWidth = 2560;

        [Header("Dynamic Values")] 
        [Tooltip("How open the borders are animated")] [SerializeField, Range(0, 1)]
        private float openWeight = 1f;

        public float OpenWeight => Mathf.Clamp01(openWeight);
        public Layout BorderLayout => borderLayout;

        private void Update()
        {
            if (Application.isPlaying)
            {
                UpdateRect();
            }
        }
        
        private void UpdateRect()
        {
            float angle = Mathf.Abs(borderLayout.Rotation);
            // Maps |rotation| to 0..1. At 0° DeltaAngle gives 90, which yields 1, so targetHeight
            // is the 1080 reference height. At 90° it yields 0, giving the 1920 width, and at 45°
            // it yields 0.5, giving 1500.
            float stackedPortions = Mathf.Clamp01(Mathf.DeltaAngle(angle, 90f) / 90f);
            float targetHeight = Mathf.Lerp(ScreenSizeReference.x, ScreenSizeReference.y, stackedPortions);
            // Always 7 tiles per side (2×7×153 = 2142 at the default tile height) plus the opening
            // gap. At OpenWeight 1 and 0° with 1 inner tile, the gap is 1080 − 306 = 774, for 2916
            // in total. At OpenWeight 0 the gap term is zero, and negative inner counts widen it.
            float totalHeight = borderLayout.TotalTileCount * tileHeight * 2f 
                                + Mathf.Lerp(0f, targetHeight - borderLayout.InnerTileCount * tileHeight * 2f, OpenWeight);
            bordersSizer.sizeDelta = new Vector2(bordersWidth, totalHeight);
            // The top strip shifts down and the bottom strip shifts up by one side's full tile
            // stack height.
            float offset = borderLayout.TotalTileCount * tileHeight;
            topBordersRect.anchoredPosition = new Vector2(0, -offset);
            bottomBordersRect.anchoredPosition = new Vector2(0, offset);
            // Triangles move out with the open weight, from 0 to TrianglePatternHeight in opposite
            // directions.
            float triangleHeight = Mathf.Lerp(0, borderLayout.TrianglePatternHeight, OpenWeight);
            topTriangleRect.anchoredPosition = new Vector2(0, -triangleHeight);
            bottomTriangleRect.anchoredPosition = new Vector2(0, +triangleHeight);
            bordersSizer.rotation = Quaternion.Euler(0, 0, borderLayout.Rotation);
            // The square root opens the mask faster at first; OpenWeight 0.25 already gives half
            // size.
            float maskLerp = Mathf.Sqrt(OpenWeight);
            // Up to 45° the borders count as horizontal, so the mask grows in height; beyond that
            // it grows in width.
            if (angle <= 45f)
            {
                contentMask.sizeDelta = new Vector2(ScreenSizeReference.x, Mathf.Lerp(0, ScreenSizeReference.y, maskLerp));
            }
            else
            {
                contentMask.sizeDelta = new Vector2(Mathf.Lerp(0, ScreenSizeReference.x, maskLerp), ScreenSizeReference.y);
            }
        }

        private static readonly Vector2 ScreenSizeReference = new(1920, 1080);

        public void ImmediatelyCopyLayout(Layout layout)
        {
            borderLayout.SetValues(layout.InnerTileCount, layout.Rotation, layout.TrianglePatternHeight);
            UpdateRect();
        }
        /// <summary>
        /// Clamped here so OpenWeight and the lerps above stay within 0..1.
        /// </summary>
        public void SetOpenWeight(float value)
        {
            openWeight = Mathf.Clamp01(value);
        }
    }
}
