/*
 * Plays a minigame intro animation set up by a WorldMinigameIntroProperties asset, which supplies
 * an optional text sprite and an animation type number. PlayWithProperties shows the sprite, sets
 * the Type integer and fires the Play trigger. DestroyEffect removes the whole object.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(fileName = "New World Minigame Intro Properties", menuName = "ENA Dream BBQ/World Minigame Intro Properties")]
    public class WorldMinigameIntroProperties : ScriptableObject
    {
        public Sprite textSprite;
        [Min(0)]
        public int animationType;
    }
    
    [RequireComponent(typeof(ScreenSpaceEffect))]
    public class WorldMinigameIntroScreenEffect : MonoBehaviour
    {
        [SerializeField, Required]
        private Animator animator;
        
        [SerializeField, Required]
        private Image textImage;
        
        private static readonly int AnimTriggerPlay = Animator.StringToHash("Play");
        private static readonly int AnimIntType = Animator.StringToHash("Type");

        public void PlayWithProperties(WorldMinigameIntroProperties properties)
        {
            // The sprite converts to bool through Unity's object check, so the image is hidden
            // when no sprite is set.
            textImage.enabled = properties.textSprite;
            textImage.sprite = properties.textSprite;
            animator.SetInteger(AnimIntType, properties.animationType);
            animator.SetTrigger(AnimTriggerPlay);
        }

        public void DestroyEffect()
        {
            Destroy(gameObject);
        }
    }
}
