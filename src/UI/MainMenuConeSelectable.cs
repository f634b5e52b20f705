/*
 * Marks a menu option the cone highlight can follow, exposing its RectTransform cached in Awake
 * and its text's preferred width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(RectTransform))] 
    public class MainMenuConeSelectable : MonoBehaviour
    {
        [SerializeField, NaughtyAttributes.Required] private TMP_Text textMesh;
        public float PreferredWidth => textMesh.preferredWidth;
        public RectTransform RectTransform { get; private set; }
        
        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }
    }
}
