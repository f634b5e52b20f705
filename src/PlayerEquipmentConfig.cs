using UnityEngine;

namespace ObraNex.ENA4
{
    [CreateAssetMenu(fileName = "New Equipment Config", menuName = "ENA Dream BBQ/Player/Equipment Config")]
    public class PlayerEquipmentConfig : ScriptableObject
    {
        [SerializeField] private Equipment[] equipment;

        /// <returns>A deep copy of the equipment config (e.g a copy of a copy)</returns>
        public Equipment[] GetEquipmentDeepCopy(PlayerEquipment playerEquipment)
        {
            // One copy per entry, in the same order, so array indices match the asset.
            var deepCopy = new Equipment[equipment.Length];
            for (int i = 0; i < deepCopy.Length; i++)
            {
                deepCopy[i] = equipment[i].DeepCopy(playerEquipment);
            }
            return deepCopy;
        }
    }
}
