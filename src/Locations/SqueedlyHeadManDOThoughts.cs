/*
 * Keeps one reusable tween on an Animator float parameter: From() makes it run from 0 up to the
 * value the parameter had at Start, over 1.2 s. Because auto-kill is off, SpinUp and SpinDown can
 * play it forward and backward any number of times.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    [AddComponentMenu("DOTween/Squeedly Head Man DOThoughts")]
    public class SqueedlyHeadManDOThoughts : MonoBehaviour
    {
        [SerializeField]
        [Required]
        private Animator animator;

        [SerializeField]
        [AnimatorParam(nameof(animator))]
        private string parameterName;

        private Tweener thoughtSpeed;

        private float ParameterValue
        {
            get => animator.GetFloat(parameterName);
            set => animator.SetFloat(parameterName, value);
        }
        
        private void Start()
        {
            thoughtSpeed = DOTween.To(() => ParameterValue, x => ParameterValue = x, 0f, 1.2f).From().SetLoops(1).SetAutoKill(false);
        }

        public void SpinUp() => thoughtSpeed.PlayForward();
        public void SpinDown() => thoughtSpeed.PlayBackwards();
    }
}
