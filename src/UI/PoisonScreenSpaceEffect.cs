/*
 * Each frame moves the image colour toward activeColor while the sibling ScreenSpaceEffect is
 * active and toward inactiveColor otherwise. Awake starts it at inactiveColor.
 */
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(ScreenSpaceEffect))]
    public class PoisonScreenSpaceEffect : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        
        [SerializeField]
        private Color activeColor;

        [SerializeField]
        private Color inactiveColor;

        [SerializeField]
        [Range(0f, 10f)]
        private float transitionToActive;
        
        [SerializeField]
        [Range(0f, 10f)]
        private float transitionToInactive;

        private ScreenSpaceEffect screenSpaceEffect;

        private void Awake()
        {
            screenSpaceEffect = GetComponent<ScreenSpaceEffect>();
            image.color = inactiveColor;
        }

        private void Update()
        {
            RecalculateColor(screenSpaceEffect.CurrentState == ScreenSpaceEffect.State.Active);
        }

        private void RecalculateColor(bool isActive)
        {
            // A transition time of zero snaps straight to the target colour. Otherwise deltaTime
            // divided by that time is the step given to the Color MoveTowards extension, for
            // example about 0.0083 a frame for 2 seconds at 60 fps.
            if (isActive)
                image.color = transitionToActive > 0 ? image.color.MoveTowards(activeColor, Time.deltaTime / transitionToActive) : activeColor;
            else
                image.color = transitionToInactive > 0 ? image.color.MoveTowards(inactiveColor, Time.deltaTime / transitionToInactive) : inactiveColor;

        }
    }
}
