/*
 * This writes a random value in [0, 1) to a named float parameter on the animator running this
 * state, at most once per updateInterval seconds of level time. On state entry it hashes the name,
 * checks that the parameter exists as a float, and sets a first value. Each state update after
 * that tries again, gated by nextUpdateTime.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// Randomizes the value of a float parameter on the animator the StateMachineBehaviour is attached to.
    /// Useful for unique variations without adding arbitrary parameters to the animators
    /// </summary>
    public class AnimatorParameterRandomizer : StateMachineBehaviour
    {
        [Tooltip("The *exact* name of the float parameter to target on the animator")][SerializeField] string parameterName;
        [Tooltip("How often the value should be randomized. Occurs at most once per update so a value of 0 will always run once every update.")][SerializeField][Min(0)] float updateInterval;

        /// <summary>
        /// Level time (Time.timeSinceLevelLoad) from which the next value may be written.
        /// </summary>
        private float nextUpdateTime;
        private System.Random random;
        private int parameterHash;
        private bool hasParameter;
        
        private void Awake()
        {
            //Starts at minimum time so it always sets on start
            nextUpdateTime = float.MinValue;
            
            random = new System.Random();
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            parameterHash = Animator.StringToHash(parameterName);
            // Cached so SetNext can skip the animator when the parameter is missing or is not a
            // float.
            hasParameter = animator.HasParameter(parameterHash, AnimatorControllerParameterType.Float);
            
            if (hasParameter)
            {
                SetNext(animator);
            }
            else
            {
                Debug.LogWarning($"AnimatorParameterRandomizer behavior added to animator \"{animator.name}\" on \"{animator.gameObject.name}\" but it has an undefined parameterName!");
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetNext(animator);
        }

        private void SetNext(Animator animator)
        {
            float time = Time.timeSinceLevelLoad;
            
            //Check can update
            if (!hasParameter || time < nextUpdateTime)
            {
                return;
            }
            
            animator.SetFloat(parameterHash, (float) random.NextDouble());

            // The next update is aligned to the interval grid, not to the current moment. With an
            // interval of 0.5 at time 3.7, the result is 3.7 - 0.2 + 0.5 = 4.0. An interval of 0
            // sets it to the current time, so every later update passes the check.
            nextUpdateTime = updateInterval <= 0 ? time : (time - (time % updateInterval)) + updateInterval;
        }
    }
}
