/*
 * Base asset type for one supporter content item, exposing its thumbnail, description text and
 * audio event name as read-only values. SetBaseValues overwrites the thumbnail and description
 * only with usable input. A null sprite, or a null, empty or whitespace description, keeps the
 * current value, so callers can pass partial data.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public abstract class SupporterContent : ScriptableObject
    {
        [BoxGroup("Core")]
        [Tooltip("Thumbnail preview of the content for display in menus.")]
        [SerializeField]
        [Required]
        private Sprite thumbnail;

        [BoxGroup("Core")]
        [Tooltip("Description of the content to be displayed when the player opens this content")]
        [SerializeField]
        [TextArea(10,40)]
        private string description;
        
        /// <summary>
        /// Hidden in the inspector and never written by this type, so it keeps whatever value is
        /// serialized.
        /// </summary>
        [BoxGroup("Core")]
        [Tooltip("Optional audio event for this content which is played when opened. Typically a developer commentary or some sort of unused audio.")]
        [SerializeField]
        [HideInInspector]
        private string audioEvent;

        public Sprite Thumbnail => thumbnail;

        public string Description => description;

        public string AudioEvent => audioEvent;

        public void SetBaseValues(Sprite thumbnailValue, string descriptionValue)
        {
            thumbnail = thumbnailValue != null ? thumbnailValue : thumbnail;
            description = !string.IsNullOrWhiteSpace(descriptionValue) ? descriptionValue : description;
        }
    }
}
