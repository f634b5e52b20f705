/*
 * On Awake, spawns the shared scene content chosen by the three flags: the HUD and Overlays
 * prefabs from Resources at the world origin, and a new object holding a
 * PreferencesRenderingVolumeController. It then destroys its own GameObject, so each spawner acts
 * once.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class ContentSpawner : MonoBehaviour
    {
        [SerializeField] private bool spawnHUD = true;
        [SerializeField] private bool spawnOverlays = true;
        [SerializeField] private bool spawnPreferencesRenderingVolume = true;
        
        private void Awake()
        {
            if(spawnHUD)
                Instantiate(Resources.Load<GameObject>("HUD"), Vector3.zero, Quaternion.identity);
            if(spawnOverlays)
                Instantiate(Resources.Load<GameObject>("Overlays"), Vector3.zero, Quaternion.identity);
            if (spawnPreferencesRenderingVolume)
            {
                var volume = new GameObject("Preferences Rendering Volume");
                volume.AddComponent<PreferencesRenderingVolumeController>();
            }
            Destroy(gameObject);
        }
    }
}
