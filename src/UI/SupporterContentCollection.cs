/*
 * Asset describing one supporter collection: its save key, titles, thumbnail and an array of
 * content slots, twelve by default. Title and HasUnlockAccess depend on access, which requires
 * both supporter ownership and the current meta save holding the collectable under SaveKey. The
 * key is chosen in the inspector from CollectableLookup's dropdown list.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Supporter Content/Collection", order = 1000)]
    public class SupporterContentCollection : ScriptableObject
    {
        [BoxGroup("Identifier")]
        [SerializeField]
        [Dropdown(nameof(KeyDropdown))]
        private string saveKey = "hgd_default_value";
        
        [BoxGroup("Content")]
        [SerializeField]
        private string title = "Title";
        
        [BoxGroup("Content")]
        [SerializeField]
        [Required]
        private Sprite thumbnailSprite;

        [BoxGroup("Content")]
        [SerializeField]
        private string lockedTitle = "Dog ??";

        /// <summary>
        /// Slots may be left null; menu buttons treat a null slot or an index past the end as no
        /// content.
        /// </summary>
        [BoxGroup("Content")]
        [SerializeField]
        private SupporterContent[] contents = new SupporterContent[12];

        public string Title => HasUnlockAccess ? title : lockedTitle;

        public SupporterContent[] Contents => contents;

        /// <summary>
        /// Ownership is checked first, so the meta save is consulted only when supporter ownership
        /// holds.
        /// </summary>
        public bool HasUnlockAccess => DLCOwnership.OwnsSupporterEdition && MetaSaveFile.Current.HasCollectable(saveKey);

        private DropdownList<string> KeyDropdown => CollectableLookup.dropdownList;

        public string SaveKey => saveKey;

        public Sprite ThumbnailSprite => thumbnailSprite;
    }
}
