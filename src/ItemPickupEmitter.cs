/*
 * Scene component that gives the player an item when TryPickup is called; TryPickupVoid exposes
 * the same call for callers that need a void method. It validates the key against Items and checks
 * carry capacity. It can also advance a quest objective by the quantity. It then grants the item
 * to the save, or as temporary local equipment, and destroys its own GameObject.
 */
using LMirman.VespaIO;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Emitters/Item Pickup Emitter")]
    public class ItemPickupEmitter : MonoBehaviour
    {
        [ValidateInput(nameof(IsValidName), "Lookup ID invalid. Verify the name matches the key property on the item.")]
        [SerializeField] private string itemID = "item_";
        [Range(1, 64), SerializeField] private int quantity = 1;

        [SerializeField] private bool isTempEquipment = false;
        [SerializeField] private bool isQuestItem = false;
        
        [EnableIf(nameof(isQuestItem))]
        [SerializeField] private string questID = "";
        
        [EnableIf(nameof(isQuestItem))]
        [SerializeField] private string questObjectiveID = "";

        private bool pickedUp = false;
        
        public void TryPickupVoid()
        {
            TryPickup();
        }

        public bool TryPickup()
        {
            if (pickedUp)
            {
                Debug.LogWarning($"Can't pick up item twice with name: {itemID}");
                return false;
            }

            if (!Items.Lookup.TryGetValue(itemID, out Item item))
            {
                Debug.LogError($"No item found in database with name: {itemID}");
                return false;
            }
            
            if (!Inventory.ItemHasVacantSpace(item, 1))
            {
                Debug.LogWarning($"Inventory at capacity of item: {itemID}");
                return false;
            }
            
            // An empty questID skips quest progress even when isQuestItem is set; new progress is
            // the current completion plus quantity, for example 2 + 1 = 3.
            if (isQuestItem && questID != "")
            {
                SaveDataPlayerQuestData.ObjectiveProgress currentProgress = Quests.GetObjectiveProgress(questID, questObjectiveID);
                Quests.SetObjectiveProgress(questID, questObjectiveID, currentProgress.Completion + quantity, true);
                
            }

            GrantAndEquip(item);
            
            // Destruction is deferred by 0.01 seconds, so pickedUp is what rejects repeat calls in
            // that window.
            Destroy(gameObject, 0.01f);
            pickedUp = true;
            return true;
        }

        private void GrantAndEquip(Item item)
        {
            // Temporary equipment goes only to the current player's local equipment and is made
            // active, not stored in the save; with no player instance nothing is granted.
            if (isTempEquipment)
            {
                if (PlayerCore.Instance == null)
                {
                    return;
                }
                
                PlayerCore.Instance.Equipment.GrantLocalEquipment(itemID);
                PlayerCore.Instance.Equipment.SetActiveEquipmentByKey(itemID);
            }
            else
            {
                SaveFile.CurrentSave.Inventory.GrantItem(item, quantity);
                // A saved item is made active at once only if the player has equipment registered
                // under its key.
                if (PlayerCore.Instance != null && PlayerCore.Instance.Equipment.TryGetEquipment(item.Key, out _))
                {
                    PlayerCore.Instance.Equipment.SetActiveEquipmentByKey(itemID);
                }
            }
        }

        private bool IsValidName()
        {
            // Backs the inspector validation message on itemID.
            return itemID != null && Items.Lookup.ContainsKey(itemID);
        }
    }
}
