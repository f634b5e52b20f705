/*
 * On start, asks the shared entity randomizer for a type number and writes it to the chosen
 * integer animator parameter, so each spawned entity shows one variant.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventEntity : MonoBehaviour
    {
        [SerializeField][Required]
        private Animator animator;
        [SerializeField][AnimatorParam(nameof(animator), AnimatorControllerParameterType.Int)]
        private int parameter;

        private void Start()
        {
            int type = PurgeEventEntityRandomizerComponent.Instance.Randomizer.GetEntityType();
            animator.SetInteger(parameter, type);
        }
    }
}
