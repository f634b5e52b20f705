/*
 * Sends the player to the scene changer's destination when an object with a PlayerRegionObserver
 * enters this trigger or when Teleport is called. It can add a cutscene restriction keyed by this
 * component, which is lifted on destroy.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/Scene Gateway")]
    public class SceneGateway : MonoBehaviour
    {
        [SerializeField] private bool restrictPlayer;

        [SerializeField] private SceneChanger sceneChanger;

        void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out PlayerRegionObserver _))
            {
                Teleport();
            }
        }

        void OnDestroy()
        {
            GameContext.RemoveRestriction(this);
        }

        public void Teleport()
        {
            if (restrictPlayer)
            {
                GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
            }
            sceneChanger.GoToDestination();
        }
    }
}
