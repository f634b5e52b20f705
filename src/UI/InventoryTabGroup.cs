/*
 * Keeps a mask image matched to the selected tab and supplies the sprite of the tab before or
 * after a given index, wrapping around the item list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Extends the utilities tab group with tab sprites and a mask image that follows the current tab.
    /// </summary>
    public class InventoryTabGroup : LMirman.Utilities.UI.TabGroup
    {
        [SerializeField]
        private Image maskImage;
        [SerializeField]
        private Sprite[] maskSprites = new Sprite[0];
        [SerializeField]
        private Sprite[] tabImages = new Sprite[0];

        public Sprite GetNextTabSprite(int relativeIndex)
        {
            // Wraps forward: with 3 items, index 2 gives 0, and the clamp keeps the result inside
            // tabImages.
            int i = (relativeIndex + 1) % items.Count;
            return tabImages[Mathf.Clamp(i, 0, tabImages.Length - 1)];
        }
        
        public Sprite GetPreviousTabSprite(int relativeIndex)
        {
            // Adding items.Count before subtracting keeps the result non-negative for index 0:
            // with 3 items it gives 2.
            int i = (relativeIndex + items.Count - 1) % items.Count;
            return tabImages[Mathf.Clamp(i, 0, tabImages.Length - 1)];
        }
        
        protected override void OnItemChanged(LMirman.Utilities.UI.Tab item)
        {
            base.OnItemChanged(item);
            if (maskImage)
            {
                maskImage.sprite = maskSprites.Length > 0
                    ? maskSprites[Mathf.Clamp(currentIndex, 0, maskSprites.Length - 1)]
                    : null;
            }
        }
    }
}
