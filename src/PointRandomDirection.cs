/*
 * Turns the object by a random whole-degree yaw at start, then removes this component.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class PointRandomDirection : MonoBehaviour
    {
        void Start()
        {
            var euler = new Vector3(0, Random.Range(0, 360), 0);
            transform.Rotate(euler);
            Destroy(this);
        }
    }    
}
