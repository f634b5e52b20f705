/*
 * Fades a full-screen image in or out in step with the sibling ScreenSpaceEffect: play starts the
 * entrance transition and stop starts the exit. In LateUpdate each transition moves a timer from 0
 * to 1 over its duration. The image takes its colour from the gradient, with alpha scaled by the
 * curve. After the entrance the last colour stays on screen; after the exit the image is cleared
 * and disabled.
 */
using System;
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(Image), typeof(ScreenSpaceEffect))]
    public class FadeScreenEffect : MonoBehaviour
    {
        [SerializeField]
        private FadeProperties properties = new FadeProperties();
        
        /// <summary>
        /// The transition being played, or null when idle, in which case LateUpdate leaves the
        /// image alone.
        /// </summary>
        private FadeProperties.Transition currentTransition;
        /// <summary>
        /// True for the entrance so its final colour stays on screen; false for the exit so the
        /// image is cleared and disabled when it ends.
        /// </summary>
        private bool holdLast;
        private float timer;

        private ScreenSpaceEffect screenSpaceEffect;
        private Image image;
        
        public void Awake()
        {
            image = GetComponent<Image>();
            screenSpaceEffect = GetComponent<ScreenSpaceEffect>();

            holdLast = false;
            currentTransition = null;
            
            // Starts fully transparent so nothing shows before the first transition.
            image.color = new Color(0, 0, 0, 0);
        }

        //On event script

        private void OnEnable()
        {
            screenSpaceEffect.OnPlay.AddListener(PlayEnter);
            screenSpaceEffect.OnStop.AddListener(PlayExit);
        }

        private void OnDisable()
        {
            screenSpaceEffect.OnPlay.RemoveListener(PlayEnter);
            screenSpaceEffect.OnStop.RemoveListener(PlayExit);
        }

        private void LateUpdate()
        {
            if (currentTransition != null)
            {
                // The timer is normalised. With duration 2 at 60 fps (deltaTime about 0.0167) it
                // gains about 0.0083 a frame and reaches 1 after about 120 frames.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / currentTransition.duration);

                Color color = currentTransition.gradient.Evaluate(timer);
                // The curve output is clamped to 0..1, so curve keys above 1 or below 0 cannot
                // push alpha outside the range the gradient allows.
                color.a *= Mathf.Clamp01(currentTransition.curve.Evaluate(timer));
                image.color = color;

                if (timer >= 1)
                {
                    currentTransition = null;

                    if (!holdLast)
                    {
                        image.color = new Color(0, 0, 0, 0);
                        image.enabled = false;
                    }
                }
            }
        }

        public void SetProperties(FadeProperties value)
        {
            properties = value;
            // If the effect is already active, the new entrance restarts from time 0 so the change
            // shows at once.
            if (screenSpaceEffect.CurrentState == ScreenSpaceEffect.State.Active)
                PlayEnter();
        }

        private void PlayEnter()
        {
            image.enabled = true;
            holdLast = true;
            timer = 0;
            currentTransition = properties.entrance;
        }

        private void PlayExit()
        {
            image.enabled = true;
            holdLast = false;
            timer = 0;
            currentTransition = properties.exit;
        }

        [Serializable]
        public class FadeProperties
        {
            [Serializable]
            public class Transition
            {
                [Range(0.01f, 5.0f)]
                public float duration = 1.0f;
                
                [Tooltip("The alpha values along the enter transition.\n\n" +
                         "** The start and end time should be 0-1 regardless of the duration!")]
                public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
                
                [Tooltip("The color values along the enter transition. " +
                         "The gradient alpha values are multiplicative with the `enterCurve` so usually you should avoid setting them.")]
                public Gradient gradient = new Gradient();

                public Transition() {}

                /// <summary>
                /// Entrance curves run alpha from 0 to 1 and exit curves from 1 to 0, both linear
                /// over normalised time.
                /// </summary>
                public Transition(float duration, bool isEntrance)
                {
                    this.duration = duration;
                    curve = isEntrance ? AnimationCurve.Linear(0, 0, 1, 1) : AnimationCurve.Linear(0, 1, 1, 0);
                }
            }

            public Transition entrance = new Transition(1, true);
            public Transition exit = new Transition(1, false);
        }
    }
}
