/*
 * Shows a graphic in white when the meta save file holds the collectable named by saveKey, and in
 * gray otherwise. The check is made on each enable. KeyDropdown supplies the inspector's list of
 * keys from CollectableLookup.
 */
using System;
using NaughtyAttributes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [Obsolete("Designed for an old version of the extras menu. Should not be used and will be removed in the future.")]
    public class LegacyExtrasMenuContent : MonoBehaviour
    {
        [BoxGroup("Identifier"), SerializeField, Dropdown(nameof(KeyDropdown))] private string saveKey = "hgd_default_value";
        
        [BoxGroup("Components"), SerializeField] private Graphic graphic;

        private bool HasCollected => MetaSaveFile.Current.HasCollectable(saveKey);
        private DropdownList<string> KeyDropdown => CollectableLookup.dropdownList;
        private void OnEnable()
        {
            graphic.color = HasCollected ? Color.white : Color.gray;
        }
    }
}
