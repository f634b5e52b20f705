/*
 * Highlights a text label when any supporter content in the loaded collection set is still unseen.
 * On each enable it turns the TextAnimator behaviours on and applies the supporter colour;
 * otherwise it turns them off and applies standardColor. The check runs only on enable.
 */
using Febucci.UI;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class SupporterHighlightText : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField, Required] private TMP_Text textMesh;
        [SerializeField, Required] private TextAnimator textAnimator;

        [Header("Values")]
        [SerializeField] private Color standardColor = Color.white;

        private void OnEnable()
        {
            bool status = MetaSaveFile.Current.GetHasAnyUnseenSupporterContent(SupporterContentLoader.CollectionSet);

            textAnimator.EnableBehaviorsLocally(status);
            textMesh.color = status ? SupporterContentMenu.SupporterColor : standardColor;
        }
    }
}
