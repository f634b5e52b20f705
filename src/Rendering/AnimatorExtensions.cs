/*
 * These extension methods report whether an Animator's controller defines a parameter with a given
 * name hash, optionally also of a given type. Each one scans the parameter list in order and
 * returns false when no controller is assigned.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public static class AnimatorExtensions
    {
        public static bool HasParameter(this Animator animator, int nameHash)
        {
            // Without a controller there are no parameters to scan, so this returns early.
            if (animator.runtimeAnimatorController == null)
            {
                return false;
            }

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            { 
                if (parameter.nameHash == nameHash)
                {
                    return true;
                }
            }
            
            return false;
        }

        public static bool HasParameter(this Animator animator, int nameHash, AnimatorControllerParameterType parameterType)
        {
            if (animator.runtimeAnimatorController == null)
            {
                return false;
            }

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            { 
                // The name hash and the type must both match, so a Float query for a parameter
                // declared as Int returns false.
                if ((parameter.nameHash == nameHash) && (parameter.type == parameterType))
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
