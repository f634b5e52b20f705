/*
 * Links a PlayerRelocator on the same object to a HiddenAreaController through UpdateAreaState: an
 * entrance reports true when relocation starts, and an exit reports false on OnRelocate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(PlayerRelocator))]
    public class HiddenAreaRelocator : MonoBehaviour
    {
        private enum RelocatorType { Entrance, Exit }
        [Header("Hidden Area")]
        [SerializeField] private HiddenAreaController areaController;
        [SerializeField] private RelocatorType type;

        private void Awake()
        {
            var relocator = GetComponent<PlayerRelocator>();
            if (type == RelocatorType.Entrance)
            {
                // Listeners are added once in Awake and never removed, so every matching
                // relocation event calls UpdateArea.
                relocator.OnStartRelocate.AddListener(UpdateArea);
            }
            else
            {
                relocator.OnRelocate.AddListener(UpdateArea);
            }
        }

        private void UpdateArea()
        {
            bool isEntrance = type == RelocatorType.Entrance;
            areaController.UpdateAreaState(isEntrance);
        }
    }
}
