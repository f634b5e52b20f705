/*
 * Drives one content slot button. The menu assigns the button's Index and owning menu, SetButton
 * fills it from the collection's content at that index, and a click asks the menu to open that
 * index. A null collection, an out-of-range index or a null slot hides the button and clears
 * HasContent. Otherwise the button shows the thumbnail and a video icon for video content, and it
 * is interactable only when the collection is unlocked. SetInteractable also swaps the thumbnail
 * material and icon color; the menu calls it directly when forcing access.
 */
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(Button))]
    public class SupporterContentMenuButton : MonoBehaviour
    {
        [SerializeField]
        [Required]
        private AspectRatioFitter aspectRatioFitter;

        [SerializeField]
        [Required]
        private AspectRatioCalculator aspectRatioCalculator;
        
        [SerializeField]
        [Required]
        private Button button;

        [Header("Video Icon")]
        [SerializeField]
        [Required]
        private Image videoIconImage;
        
        [SerializeField]
        private Color standardVideoIconColor = Color.white;

        [SerializeField]
        private Color lockedVideoIconColor = Color.black;

        [Header("Thumbnail")]
        [SerializeField]
        [Required]
        private Image thumbnailImage;

        [SerializeField]
        [Required]
        private Material standardMaterial;

        [SerializeField]
        [Required]
        private Material lockedMaterial;

        public SupporterContentMenu SupporterContentMenu { get; set; }
        public int Index { get; set; }
        public bool HasContent { get; private set; }

        private void Awake()
        {
            // Registered in Awake, so each instance adds its click listener once.
            button.onClick.AddListener(OnClick);
            aspectRatioFitter.enabled = true;
        }

        private void OnClick()
        {
            SupporterContentMenu.OpenContentAtIndex(Index);
        }

        public void SetButton([CanBeNull] SupporterContentCollection collection)
        {
            // Checks run in order, so the slot is read only when the collection exists and Index
            // lies within its array.
            if (collection == null || !collection.Contents.InBounds(Index) || collection.Contents[Index] == null)
            {
                HasContent = false;
                thumbnailImage.enabled = false;
                videoIconImage.enabled = false;
                SetInteractable(false);
                // The button is deactivated only after its state is cleared and it is made
                // non-interactable.
                gameObject.SetActive(false);
                return;
            }

            HasContent = true;
            SupporterContent content = collection.Contents[Index];
            thumbnailImage.sprite = content.Thumbnail;
            thumbnailImage.enabled = true;
            // The icon appears only for SupporterVideo content.
            videoIconImage.enabled = content is SupporterVideo;
            // Called after the new sprite is assigned, so the recalculation sees the current
            // thumbnail.
            aspectRatioCalculator.RecalculateAspect();
            // Locked collections still show the thumbnail, but with lockedMaterial and the locked
            // icon color.
            SetInteractable(collection.HasUnlockAccess);
            gameObject.SetActive(true);
        }

        public void SetInteractable(bool value)
        {
            button.interactable = value;
            thumbnailImage.material = value ? standardMaterial : lockedMaterial;
            videoIconImage.color = value ? standardVideoIconColor : lockedVideoIconColor;
        }
    }
}
