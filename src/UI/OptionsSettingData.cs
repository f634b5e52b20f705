/*
 * Holds a setting's display name and description and reports selection and pointer hover to an
 * OptionsMenu, which previews that information. Select/deselect and pointer enter/exit are
 * forwarded as separate set/remove pairs. Each call passes this object, so the menu can tell which
 * entry is leaving.
 */
using NaughtyAttributes;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    public class OptionsSettingData : MonoBehaviour, IOptionsData, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region Components

        [Header("Components")]
        [SerializeField, Required("Please specify options menu explicitly. Otherwise, one will be found on Start, but the operation is expensive.")] private OptionsMenu optionsMenu;
        [SerializeField] private TMP_Text labelTextMesh;

        #endregion

        #region Information

        [Header("Information")]
        [SerializeField]
        private string settingName = "Untitled Setting";
        [SerializeField, TextArea(3, 10)]
        private string settingDescription = "No information provided";

        #endregion

        #region Accessors

        public string Name => settingName;
        public string Description => settingDescription;
        /// <summary>
        /// Unity's per-object instance ID, unique among loaded objects, exposed through
        /// IOptionsData.
        /// </summary>
        public int InstanceID => GetInstanceID();

        #endregion
        
        private void Start()
        {
            if (optionsMenu == null)
            {
                // Runs only when nothing was assigned in the inspector or through SetOptionsMenu;
                // the search covers everything under this object's root.
                optionsMenu = transform.root.GetComponentInChildren<OptionsMenu>();
            }
        }
        
        public void SetOptionsMenu(OptionsMenu value)
        {
            optionsMenu = value;
        }

        public void SetInformation(string nameValue, string descriptionValue)
        {
            settingName = nameValue;
            settingDescription = descriptionValue;

            // Only the name goes on the label; the description is kept for the menu's preview.
            labelTextMesh.text = settingName;
        }
        
        public void OnSelect(BaseEventData eventData)
        {
            optionsMenu.SetSelectDataPreview(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            optionsMenu.RemoveSelectDataPreview(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            optionsMenu.SetHoverDataPreview(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            optionsMenu.RemoveHoverDataPreview(this);
        }
    }
}
