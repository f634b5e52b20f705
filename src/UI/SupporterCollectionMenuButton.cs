/*
 * Drives one collection tile in the supporter menu. SetCollection binds the tile to a menu and a
 * collection and subscribes once to the menu's CollectionChanged, so the tile knows whether it is
 * the selected collection. It then refreshes the lock and unseen visuals. UpdateUnlockVisuals
 * recomputes sprites, colors, materials and the unseen badge from the collection's unlock access
 * and the meta save's unseen flag; it reruns whenever the tile is enabled or an extra is marked as
 * seen. Update animates every frame: the badge breathes while unseen, and the tile's scale eases
 * between its deselected and selected sizes. UpdateUnlockVisuals sets the border color, but it
 * reaches the border image only when the selection handler runs.
 */
using DG.Tweening;
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class SupporterCollectionMenuButton : MonoBehaviour
    {
        [Header("Background")]
        [SerializeField]
        [Required]
        private Image backgroundImage;

        [SerializeField]
        private Color unseenBackgroundColor = Color.yellow;

        [SerializeField]
        private Color unlockedBackgroundColor = Color.gray;

        [SerializeField]
        private Color lockedBackgroundColor = Color.black;

        [SerializeField]
        [Required]
        private Sprite backgroundLockedSprite;
        
        [SerializeField]
        [Required]
        private Sprite backgroundUnlockedSprite;

        [Header("Thumbnail")]
        [SerializeField]
        [Required]
        private Image dogBase;

        [SerializeField]
        [Required]
        private Image dogSkin;

        [SerializeField]
        [Required]
        private Material standardMaterial;

        [SerializeField]
        [Required]
        private Material lockedMaterial;

        [Header("Unseen Badge")]
        [SerializeField]
        [Required]
        private Image unseenBadge;

        /// <summary>
        /// Passed with the level time to MathExtensions.GetPingPongTValue to get the badge's
        /// breathe weight; the inspector floors it at 0.1.
        /// </summary>
        [SerializeField]
        [Min(0.1f)]
        private float badgeBreatheRate = 1f;
        
        /// <summary>
        /// Scale that the badge eases toward from Vector3.one as the breathe weight rises.
        /// </summary>
        [SerializeField]
        private Vector3 badgeBreatheScale = Vector3.one;

        [SerializeField]
        private Ease badgeBreatheEase = Ease.InOutSine;

        [Header("Border")]
        [SerializeField]
        [Required]
        private Image borderImage;

        [SerializeField]
        private Color unlockedBorderColor = Color.white;

        [SerializeField]
        private Color lockedBorderColor = Color.black;

        [Header("Selected Scale")]
        [SerializeField]
        [Min(0.01f)]
        private float selectedScaleTime = 0.3f;
        
        [SerializeField]
        private Vector3 deselectedScaleValue = Vector3.one * 0.8f;

        [SerializeField]
        private Vector3 selectedScaleValue = Vector3.one;

        [SerializeField]
        private Ease selectedScaleEase = Ease.OutBack;

        /// <summary>
        /// Set once the CollectionChanged handler is attached, so repeated SetCollection calls do
        /// not attach it again.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Cached by UpdateUnlockVisuals and read every frame to decide whether the badge animates.
        /// </summary>
        private bool isUnseen;
        private bool isSelected;
        /// <summary>
        /// Scale progress from deselected (0) to selected (1); MoveTowards keeps it within that
        /// range.
        /// </summary>
        private float selectedWeight;
        /// <summary>
        /// Base border color from the unlock state. The selection handler shows it unchanged when
        /// selected and dimmed otherwise.
        /// </summary>
        private Color borderColor = Color.white;

        private RectTransform rectTransform;
        private SupporterContentMenu contentMenu;
        /// <summary>
        /// May be null; UpdateUnlockVisuals treats a null collection as locked and seen.
        /// </summary>
        [CanBeNull] private SupporterContentCollection targetCollection;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // Resetting on enable makes a re-enabled tile grow from the deselected size instead of
            // resuming its old scale.
            selectedWeight = 0f;
            
            // The static event is attached on enable and removed on disable, so a disabled tile is
            // not refreshed by it.
            MetaSaveFileData.ExtraMarkedAsSeen += MetaSaveFileDataOnExtraMarkedAsSeen;
            // Refreshing on enable picks up unlock or seen changes made while the tile was
            // disabled.
            UpdateUnlockVisuals();
        }

        private void OnDisable()
        {
            MetaSaveFileData.ExtraMarkedAsSeen -= MetaSaveFileDataOnExtraMarkedAsSeen;
        }

        private void MetaSaveFileDataOnExtraMarkedAsSeen()
        {
            UpdateUnlockVisuals();
        }

        private void Update()
        {
            // Does nothing once the tile is seen, so the badge keeps its last scale;
            // UpdateUnlockVisuals disables the badge in that case.
            void UpdateBadgeTween()
            {
                if (!isUnseen)
                {
                    return;
                }
                // Uses the shared level time instead of a per-tile timer, so all unseen badges
                // breathe in step.
                float weight = MathExtensions.GetPingPongTValue(Time.timeSinceLevelLoad, badgeBreatheRate);
                unseenBadge.rectTransform.localScale = DOVirtual.EasedValue(Vector3.one, badgeBreatheScale, weight, badgeBreatheEase);
            }

            void UpdateScaleTween()
            {
                // Example: with selectedScaleTime 0.3 and a 60 fps frame of about 0.0167 s, the
                // weight moves about 0.056 per frame and reaches the target in about 18 frames.
                // MoveTowards never overshoots the target.
                selectedWeight = Mathf.MoveTowards(selectedWeight, isSelected ? 1 : 0, Time.deltaTime / selectedScaleTime);
                // The weight is eased, so with OutBack the scale can briefly pass
                // selectedScaleValue before settling.
                rectTransform.localScale = DOVirtual.EasedValue(deselectedScaleValue, selectedScaleValue, selectedWeight, selectedScaleEase);
            }
            
            UpdateBadgeTween();
            UpdateScaleTween();
        }

        public void OnClick()
        {
            // Hands the bound collection, possibly null, to the menu's collection overload. The
            // menu then raises CollectionChanged, which updates every tile's selection.
            contentMenu.LoadCollection(targetCollection);
        }

        public void SetCollection(SupporterContentMenu menu, [CanBeNull] SupporterContentCollection collection)
        {
            contentMenu = menu;
            targetCollection = collection;
            
            // Needs contentMenu assigned first, because Subscribe runs the selection handler at
            // once. The subscription happens before the null check, so even a hidden tile listens
            // for selection changes.
            Subscribe();

            // A null collection hides the tile and leaves its previous sprites in place.
            if (collection == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            dogSkin.sprite = collection.ThumbnailSprite;
            UpdateUnlockVisuals();
        }

        private void Subscribe()
        {
            if (subscribed)
            {
                return;
            }

            subscribed = true;
            contentMenu.CollectionChanged += ContentMenuOnCollectionChanged;
            // Runs right away so the selection state is correct without waiting for the next
            // change.
            ContentMenuOnCollectionChanged();
        }

        private void ContentMenuOnCollectionChanged()
        {
            // A null target counts as selected when the menu has no collection loaded.
            isSelected = contentMenu.Collection == targetCollection;
            // Example: an unselected white border becomes (0.6, 0.6, 0.6) with full alpha;
            // SetA(1f) undoes the alpha that the multiply would cut to 0.6.
            borderImage.color = isSelected ? borderColor : (borderColor * 0.6f).SetA(1f);
        }

        private void UpdateUnlockVisuals()
        {
            // No collection means locked. HasUnlockAccess itself also requires supporter
            // ownership.
            bool hasUnlock = targetCollection != null && targetCollection.HasUnlockAccess;
            // Unseen requires both a collection and a loaded meta save; if either is missing, the
            // badge stays hidden.
            isUnseen = targetCollection != null && MetaSaveFile.Current != null && MetaSaveFile.Current.GetIsExtraUnseen(targetCollection.SaveKey);
            borderColor = hasUnlock ? unlockedBorderColor : lockedBorderColor;
            backgroundImage.sprite = hasUnlock ? backgroundUnlockedSprite : backgroundLockedSprite;
            // The unseen color takes priority over both lock colors.
            backgroundImage.color = isUnseen ? unseenBackgroundColor : (hasUnlock ? unlockedBackgroundColor : lockedBackgroundColor);
            // Both thumbnail layers are shown on every refresh; a locked dog is marked by
            // lockedMaterial, not by hiding it.
            dogBase.enabled = true;
            dogSkin.enabled = true;
            dogBase.material = hasUnlock ? standardMaterial : lockedMaterial;
            dogSkin.material = hasUnlock ? standardMaterial : lockedMaterial;
            unseenBadge.enabled = isUnseen;
        }
    }
}
