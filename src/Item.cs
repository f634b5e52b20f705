/*
 * ScriptableObject describing one inventory item: its lookup key and carry limit, the icons and
 * text shown in menus, the inventory preview model, and the popup shown when it is acquired.
 * Runtime code reads it through the public properties. It also reads it through IInventoryPreview,
 * whose members are implemented explicitly and so are only reachable through that interface. The
 * key attribute ties the asset to the Collections/Items lookup table that Items loads.
 */
using System;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using LMirman.Utilities.LookupTable;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Video;


namespace ObraNex.ENA4
{
    [CreateAssetMenu(fileName = "New Inventory Item", menuName = "ENA Dream BBQ/Game/Inventory Item")]
    [PublicAPI]
    public class Item : ScriptableObject, IInventoryPreview, ILookupCollectionEntry
    {
        /// <summary>
        /// Format that inserts only the title; used when the acquire title is not overridden.
        /// </summary>
        public const string DefaultAcquireTitleFormat = "{0}";
        
        [BoxGroup("Mechanics")]
        [SerializeField, LookupTableKey(typeof(Item), "Collections/Items")] private string key = null;
        
        [BoxGroup("Mechanics")]
        [SerializeField, Range(0, 64)] private int carryLimit = 1;
        
        [BoxGroup("Mechanics")]
        [SerializeField] private Category itemCategory = Category.Item;
        public string Key => key;
        public int CarryLimit => carryLimit;
        public Category ItemCategory => itemCategory;
        
        [BoxGroup("Appearance")]
        [SerializeField] private Sprite icon = null;
        public Sprite Icon => icon;

        [BoxGroup("Appearance")]
        [SerializeField, Tooltip("Version of the icon which is displayed when this item is selected in a list." +
                                 " If none provided use the standard icon, so this is not required to be set if identical to icon.")]
        private Sprite selectedIconVariant = null;
        
        /// <summary>
        /// Falls back to the regular icon when no selected variant is assigned.
        /// </summary>
        public Sprite SelectedIcon => selectedIconVariant != null ? selectedIconVariant : icon;
        
        [BoxGroup("Appearance")]
        [SerializeField] private string title = null;
        public string Title => title;

        [BoxGroup("Appearance")]
        [SerializeField, TextArea] private string shortDescription = null;
        public string ShortDescription => shortDescription;
        
        [BoxGroup("Appearance")]
        [SerializeField, TextArea] private string description = null;
        public string Description => description;
        
        [BoxGroup("Appearance")]
        [SerializeField] private VideoClip previewCinematic = null;
        public VideoClip PreviewCinematic => previewCinematic;
        
        [BoxGroup("Inventory Preview")]
        [SerializeField] private InventoryPreviewModel previewModel = default;
        private InventoryPreviewModel PreviewModel => previewModel;
        
        [BoxGroup("Inventory Preview")]
        [SerializeField] private InterfaceExposureAnimator.ValueTarget iconValueTarget = default;
        /// <summary>
        /// Controls whether the reference material field is shown in the inspector.
        /// </summary>
        private bool UseHalfToneTarget => iconValueTarget == InterfaceExposureAnimator.ValueTarget.HalfToneImage;
        
        public InterfaceExposureAnimator.ValueTarget IconValueTarget => iconValueTarget;
        
        [BoxGroup("Inventory Preview")]
        [SerializeField, ShowIf(nameof(UseHalfToneTarget)), AllowNesting] 
        private Material iconReferenceMaterial = null;
        public Material IconReferenceMaterial => iconReferenceMaterial;
        
        [BoxGroup("Item Popup")]
        [SerializeField, Label("Override Acquired Title")] private bool overrideAcquireText = false;
        
        [BoxGroup("Item Popup")]
        [SerializeField, ShowIf(nameof(overrideAcquireText)), TextArea(2,3), Label("Acquired Title"), Tooltip("Replaces {0} with the title of the item at runtime.")] 
        private string overridenAcquireText = "{0}";

        [BoxGroup("Item Popup")]
        [SerializeField, Label("Acquired Subtitle")] private string acquireSubtitle = string.Empty;
        /// <summary>
        /// {0} in the chosen format is replaced by the title; an override of "Got {0}!" with the
        /// title "Key" gives "Got Key!".
        /// </summary>
        public string AcquireTitle => string.Format(overrideAcquireText ? overridenAcquireText : DefaultAcquireTitleFormat, title);
        public string AcquireSubtitle => acquireSubtitle;
        
        [BoxGroup("Item Popup")]
        [SerializeField] private SpriteAnimator.Animation popupItemAnimation = default;
        public SpriteAnimator.Animation PopupItemAnimation => popupItemAnimation;
        
        [BoxGroup("Item Popup")]
        [SerializeField] private NotifyContext largePopupContext = NotifyContext.OnFirstGrant;
        public NotifyContext LargePopupContext => largePopupContext;

        /// <summary>
        /// Flags, so a value can combine the Item and Tool bits (3 is both); Undefined has no bits
        /// set.
        /// </summary>
        [FlagsAttribute, PublicAPI]
        public enum Category
        {
            Undefined = 0,
            Item = 1 << 0,
            Tool = 1 << 1
        }
        
        [PublicAPI]
        public enum NotifyContext
        {
            Never,
            OnFirstGrant,
            Always
        }

        #region Preview Implementation
        /// <summary>
        /// Wraps the title in rich text tags for centered alignment and the PHeader style.
        /// </summary>
        string IInventoryPreview.PreviewTitle => "<align=\"center\"><style=\"PHeader\">" + Title + "</style>";
        string IInventoryPreview.PreviewDescription => Description;
        InventoryPreviewModel IInventoryPreview.PreviewModel => previewModel;
        Sprite IInventoryPreview.PreviewSprite => icon;
        #endregion
    }
}
