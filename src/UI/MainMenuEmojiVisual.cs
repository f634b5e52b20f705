/*
 * Drives one menu emoji drawn as two stacked images. The two images always share the same sprite,
 * colour, visibility and pixel ratio, and the component also sets the emoji's animator controller
 * and the click feedback's poke index. Awake forces both images to opaque white and hides them, so
 * nothing shows until a caller uses SetVisible(true). SetAlpha changes only the alpha of the base
 * image's current colour, then copies that colour to the upper image.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class MainMenuEmojiVisual : MonoBehaviour
    {
        [SerializeField] [Required] private Animator animator;
        [SerializeField] [Required] private Image image;
        [SerializeField] [Required] private Image upperImage;
        [SerializeField] [Required] private RectTransform rectTransform;
        [SerializeField] [Required] private PivotedLayoutElement pivotedLayoutElement;
        [SerializeField] [Required] private PivotedLayoutElement upperPivotedLayoutElement;
        [SerializeField] [Required] private MenuClickScaleVisualFeedback clickFeedback;

        private void Awake()
        {
            image.color = Color.white;
            upperImage.color = Color.white;
            SetVisible(false);
        }

        public void SetVisible(bool value)
        {
            image.enabled = value;
            upperImage.enabled = value;
        }

        public void SetAlpha(float value)
        {
            var color = image.color;
            color.a = Mathf.Clamp01(value);
            image.color = color;
            upperImage.color = color;
        }

        public void SetPosition(Vector2 anchoredPosition, float rotation, float offsetAmount)
        {
            // The position is pushed outward along its own direction from the anchor. For example,
            // (3, 4) with offsetAmount 5 gives a normal of (0.6, 0.8) and a final position of (6,
            // 8). A zero position has a zero normal, so the offset has no effect there.
            var normal = anchoredPosition.normalized;
            rectTransform.anchoredPosition = anchoredPosition + normal * offsetAmount;
            // This sets the world rotation around Z only and replaces any previous rotation.
            rectTransform.rotation = Quaternion.Euler(0, 0, rotation);
        }

        public void SetScaleFactor(float value)
        {
            pivotedLayoutElement.SetPixelRatio(value, true);
            upperPivotedLayoutElement.SetPixelRatio(value, true);
        }

        public void SetSpriteImmediately(Sprite sprite)
        {
            image.sprite = sprite;
            upperImage.sprite = sprite;
        }

        public void SetAnimator(RuntimeAnimatorController animatorController)
        {
            // An unchanged controller is not reassigned, so repeated calls with the same
            // controller leave the running animation state alone instead of rebinding the
            // animator.
            if (animator.runtimeAnimatorController != animatorController)
            {
                animator.runtimeAnimatorController = animatorController;
            }
        }

        public void SetAudioParameter(int index)
        {
            clickFeedback.PokeEventIndex = index;
        }
    }
}
