/*
 * Destroys its whole GameObject on Awake, removing whatever content sits under it.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class FutureContentHider : MonoBehaviour
    {
        private void Awake() => Destroy(gameObject);
    }
}
