/*
 * Keeps a building's fall in the save. Invoke records the fall and plays a cutscene unless the
 * building is blessed, and later scene loads use Start to swap in the fallen building instead.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    public class BuildingFallEvent : MonoBehaviour
    {
        [SerializeField] private TimelineCinematic cinematic;
        [SerializeField] private GameObject buildingEventParent;
        [SerializeField] private GameObject buildingFallen;
        [SerializeField] private UnityEvent onStartFallen;

        private static bool Blessed => SaveFile.CurrentSave.GetStruct(DataType.Generic, "BuildingBlessed", false);

        // Start is called before the first frame update
        private void Start()
        {
            // A missing key and a stored false both leave the scene as authored.
            if (SaveFile.CurrentSave.TryGetStruct(DataType.Generic, "uncannyDark_BuildingFall", out bool value) && value)
            {
                buildingFallen.SetActive(true);
                buildingEventParent.SetActive(false);
                onStartFallen.Invoke();
            }
        }

        public void Invoke()
        {
            if (!Blessed)
            {
                // The flag is saved before the cutscene plays, so the next Start restores the
                // fallen layout even if the cutscene never finishes.
                SaveFile.CurrentSave.SetStruct(DataType.Generic, "uncannyDark_BuildingFall", true, true);
                cinematic.PlayCutscene();
            }
        }
    }
}
