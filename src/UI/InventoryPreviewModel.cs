/*
 * Serializable settings for one preview object: the prefab, its spawn position, its Euler rotation
 * exposed as a Quaternion, a scale defaulting to one, and the starting holder rotation read by
 * InventoryPreviewBox.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [System.Serializable]
    public class InventoryPreviewModel
    {
        [SerializeField]
        private GameObject gameObject;
        [SerializeField]
        private Vector3 position;
        [SerializeField]
        private Vector3 rotation;
        [SerializeField]
        private Vector2 initialRotation;
        [SerializeField]
        private Vector3 scale = Vector3.one;

        public GameObject GameObject => gameObject;
        public Vector3 Position => position;
        public Quaternion Rotation => Quaternion.Euler(rotation);
        public Vector3 Scale => scale;
        public Vector2 InitialRotation => initialRotation;
    }
}
