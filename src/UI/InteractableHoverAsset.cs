/*
 * Asset that stores whether an interactable shows a hover icon and which sprite animation plays
 * for it, exposed through read-only properties.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/UI/Interactable Hover Asset")]
    public class InteractableHoverAsset : ScriptableObject
    {
        [SerializeField] private bool showHoverIcon = true;
        [SerializeField] private SpriteAnimator.Animation hoverAnimation;

        public bool ShowHoverIcon => showHoverIcon;
        public SpriteAnimator.Animation HoverAnimation => hoverAnimation;
    }
}
