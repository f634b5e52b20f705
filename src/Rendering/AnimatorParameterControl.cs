/*
 * Forwards one value to one animator parameter picked in the inspector, so events with a bool,
 * float or int argument can drive that parameter.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [PublicAPI]
    public class AnimatorParameterControl : MonoBehaviour
    {
        [SerializeField, Required] private Animator animator;
        [SerializeField, AnimatorParam("animator")] private string parameterName;

        public void SetBool(bool value) => animator.SetBool(parameterName, value);
        public void SetFloat(float value) => animator.SetFloat(parameterName, value);
        public void SetInteger(int value) => animator.SetInteger(parameterName, value);
    }
}
