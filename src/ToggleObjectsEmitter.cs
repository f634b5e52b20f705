using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Simple component displayed as a Unity Event-able function to disable/enable a list of gameObjects
    /// </summary>
    [AddComponentMenu("ENA/ Emitters/Toggle Objects Emitter")]
    public class ToggleObjectsEmitter : MonoBehaviour
    {
        [SerializeField] private List<GameObject> objectList = new List<GameObject>();

        public void Toggle(bool state)
        {
            // Null entries, such as destroyed objects, are skipped. The same state is applied to
            // every other entry.
            foreach(var obj in objectList.Where(g => g != null))
                obj.SetActive(state);
        }
    }
}
