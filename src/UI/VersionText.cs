/*
 * Writes the application version into a TMP_Text on this object each time it is enabled; without
 * one, it does nothing.
 */
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    public class VersionText : MonoBehaviour {
        private void OnEnable() {
            if (TryGetComponent(out TMP_Text t)) {
                t.text = Application.version;
            }
        }
    }
}
