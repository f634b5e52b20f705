/*
 * Supporter content asset that holds one sprite. SetImage replaces the sprite stored on this asset
 * instance.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Supporter Content/Image")]
    public class SupporterImage : SupporterContent
    {
        [SerializeField, BoxGroup("Content"), ShowAssetPreview(256, 256)]
        private Sprite imageContent;

        public Sprite ImageContent => imageContent;

        public void SetImage(Sprite imageValue)
        {
            imageContent = imageValue;
        }
    }
}
