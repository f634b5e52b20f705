/*
 * Abstract base for areas that supply a random world position to walk to.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public abstract class WalkableBounds : MonoBehaviour
    {
        public abstract Vector3 GetRandomPosition();
    }
}
