using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    /// <summary>
    /// Starts the Dancing state on Start, so the animation begins as soon as the scene loads.
    /// </summary>
    public class TaskiColdStart : MonoBehaviour
    {
        [SerializeField, Required] private Animator DancingTaski;
        
        // Start is called before the first frame update
        void Start()
        {
            DancingTaski.Play("Dancing");
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
