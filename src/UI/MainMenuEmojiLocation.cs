/*
 * Marks a spot where the menu animator may place an emoji, carrying its index, display probability
 * and scale. It also runs in edit mode, and on Awake it caches its RectTransform and forces the
 * rect to 320x320.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(RectTransform))][ExecuteAlways]
    public class MainMenuEmojiLocation : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField, NaughtyAttributes.Required, HideInInspector] private RectTransform rectTransform;
        [Header("Values")]
        [Tooltip("The index of the emoji to show at this location. " +
                 "If this is identical to another main menu emoji component " +
                 "they will show the exact same content.")]
        [SerializeField] private int uniqueIndex;
        [Tooltip("A value from 0 to 1 representing the probability this emoji will be visible at all. The higher the value the more likely it is to appear")]
        [SerializeField, Range(0f, 1f)] private float probability = 1;
        /// <summary>
        /// Scale multiplier passed to the emoji visual, limited to 0.25–4.
        /// </summary>
        [SerializeField, Range(0.25f, 4f)] private float scaleFactor = 1;
        public float ScaleFactor => scaleFactor;
        public int UniqueIndex => uniqueIndex;
        public float Probability => probability;
        public RectTransform RectTransform => rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            RectTransform.sizeDelta = new Vector2(320, 320);
        }
    }
}
