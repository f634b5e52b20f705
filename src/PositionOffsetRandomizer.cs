/*
 * Shifts the object's local position once at start by an offset chosen per axis between minimum
 * and maximum, using roll values that SaveRandomizer returns for the chosen hash type and event
 * ID.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class PositionOffsetRandomizer : MonoBehaviour
    {
        [SerializeField] private string eventID = "_RandomOffset";

        [SerializeField] private SaveRandomizerHashes.HashType hashType;
        
        [SerializeField] private Vector3 minimum;
        [SerializeField] private Vector3 maximum;
        
        private Vector3 offset;
        private int BaseHash => SaveRandomizerHashes.GetHashByType(hashType);

        private void Start()
        {
            var hash = SaveRandomizer.GetChanceRollValue(BaseHash, eventID);
            // Each axis asks with a differently shifted base hash, and its roll is the lerp
            // factor, so a roll of 0.25 with minimum 0 and maximum 4 gives 1; Mathf.Lerp clamps
            // the factor to 0 to 1.
            var hash2 = SaveRandomizer.GetChanceRollValue(BaseHash+255, eventID);
            var hash3 = SaveRandomizer.GetChanceRollValue(BaseHash+512, eventID);

            offset = new Vector3(
                Mathf.Lerp(minimum.x, maximum.x, (float)hash),
                Mathf.Lerp(minimum.y, maximum.y, (float)hash2),
                Mathf.Lerp(minimum.z, maximum.z, (float)hash3)
                );

            // The offset is added to the existing local position rather than replacing it.
            transform.localPosition += offset;
        }
    }
}
