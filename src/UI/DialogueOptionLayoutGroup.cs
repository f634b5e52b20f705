/*
 * Arranges the active RectTransform children in a grid of up to three columns of fixed item size,
 * and reports its size to Unity's layout system through ILayoutElement. Each row is centred
 * horizontally, and a shorter last row is centred on its own. Recalculate collects the children
 * and then runs Layout, which resizes this rect and places every child. In edit mode the layout
 * system triggers Recalculate through CalculateLayoutInputHorizontal. During play, callers must
 * call Recalculate themselves, including after SetValues, which changes no positions.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class DialogueOptionLayoutGroup : MonoBehaviour, ILayoutElement
    {
        [SerializeField, Range(1, 3)] private int columnCount = 1;
        [SerializeField] private Vector2 itemSize = new Vector2(256, 96);
        private readonly List<RectTransform> rects = new List<RectTransform>(8);
        private RectTransform rectTransform;
        
        /// <summary>
        /// Width and height are derived from the children counted by the last Recalculate. For
        /// example, 5 items in 3 columns of 256 by 96 give a width of 768 and a height of ceil(5/3)
        /// * 96 = 192. With no children, both are 0.
        /// </summary>
        public float minWidth => itemSize.x * Mathf.Min(rects.Count, columnCount);
        public float preferredWidth => minWidth;
        public float flexibleWidth => -1;
        public float minHeight => Mathf.CeilToInt((float)rects.Count / columnCount) * itemSize.y;
        public float preferredHeight => minHeight;
        public float flexibleHeight => -1;
        public int layoutPriority => 0;

        /// <summary>
        /// ExecuteAlways makes this run in edit mode as well, so Layout has its rect in both modes.
        /// </summary>
        private void Awake() => rectTransform = GetComponent<RectTransform>();
        public void SetValues(int columnCountValue, Vector2 itemSizeValue)
        {
            columnCount = columnCountValue;
            itemSize = itemSizeValue;
        }

        [Button]
        public void Recalculate()
        {
            rects.Clear();
            for(int i = 0; i < transform.childCount; ++i)
            {
                Transform t = transform.GetChild(i);
                if (t.gameObject.activeInHierarchy && t.TryGetComponent(out RectTransform rect))
                {
                    rects.Add(rect);
                }
            }
            Layout();
        }
        private void Layout()
        {
            int count = rects.Count;
            
            float GetX(int i)
            {
                // Items with an index below modCount fill complete rows. Past it, the row is only
                // count % columnCount wide. For example, with 5 items in 3 columns, modCount is 3:
                // indices 0 to 2 land at -256, 0 and 256, and indices 3 and 4 land at -128 and
                // 128.
                int modCount = count - count % columnCount;
                int x = i % columnCount;
                int columnCountWide = i >= modCount ? count % columnCount : columnCount;
                return x * itemSize.x - itemSize.x / 2 * (columnCountWide - 1);
            }
            
            // Rows stack downward from the top, since each child is anchored and pivoted at its
            // top centre.
            float GetY(int i) => Mathf.FloorToInt((float)i / columnCount) * -itemSize.y;
            
            rectTransform.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            
            for (int i = 0; i < rects.Count; ++i)
            {
                RectTransform rect = rects[i];
                rect.pivot = new Vector2(0.5f, 1);
                rect.anchorMin = new Vector2(0.5f, 1);
                rect.anchorMax = new Vector2(0.5f, 1);
                rect.anchoredPosition = new Vector2(GetX(i), GetY(i));
            }
        }
        public void CalculateLayoutInputHorizontal()
        {
            if(!Application.isPlaying)
                Recalculate();
        }
        /// <summary>
        /// Left empty because the horizontal pass already measures and places everything.
        /// </summary>
        public void CalculateLayoutInputVertical() {}
    }
}
