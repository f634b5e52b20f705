using LMirman.Utilities;
using LMirman.Utilities.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;
using Rewired;
using Slider = UnityEngine.UI.Slider;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Passes Select and Deselect events from a child selectable to the settings data so the preview panel
    /// follows keyboard or gamepad focus.
    /// </summary>
    public class OptionsDataSelectForwarder : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField, Required]
        private OptionsSettingData settingData;
        
        public void OnSelect(BaseEventData eventData)
        {
            settingData.OnSelect(eventData);
        }

        public void OnDeselect(BaseEventData eventData) => settingData.OnDeselect(eventData);
    }
}
