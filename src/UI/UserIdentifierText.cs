/*
 * Shows a user identifier in a TMP_Text through a format string. It uses the Steam ID when Steam
 * is initialized, and otherwise the operating system's user name. The identifier is resolved once
 * in Awake and formatted again on each enable.
 */
using Steamworks;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [RequireComponent(typeof(TMP_Text))]
    public class UserIdentifierText : MonoBehaviour {
        /// <summary>
        /// {0} receives the identifier; string.Format throws if the text is not a valid format
        /// string.
        /// </summary>
        [SerializeField] [TextArea] private string format = "{0}";

        private string userIdentifier;
        private TMP_Text textMesh;

        private void Awake() {
            textMesh = GetComponent<TMP_Text>();
            userIdentifier = GetUserIdentifier();
        }

        private void OnEnable() {
            textMesh.text = string.Format(format, userIdentifier);
        }

        private static string GetUserIdentifier() {
            if (SteamManager.Initialized) {
                CSteamID steamID = SteamUser.GetSteamID();
                // The 64-bit numeric ID, written as a decimal string.
                return steamID.m_SteamID.ToString();
            }
            else {
                return System.Environment.UserName;
            }
        }
    }
}
