/*
 * Records a generic save flag, sets a scene entrance flag and writes the save when the player
 * enters, then optionally deactivates. SaveImmediate does the same save steps without a player
 * check or deactivation.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Triggers/Save Trigger")]
    public class SaveTrigger : MonoBehaviour
    {
        [SerializeField]
        private string saveKey;

        [SerializeField]
        private bool disableOnTrigger;

        [SerializeField]
        [Tooltip("Scene entrance flag to set when this triggers.")]
        private string entranceFlag = string.Empty;

        private void Start()
        {
            // Once the flag is saved as true, the trigger switches itself off whenever that save
            // is loaded, so it does not fire again.
            if (SaveFile.CurrentSave.GetValue(DataType.Generic, saveKey, false))
            {
                gameObject.SetActive(false);
            }
        }

        public void SaveImmediate()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true, true);
            SaveFile.CurrentSave.GameState.SetAtCurrentScene(entranceFlag);
            SaveFile.WriteSave();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetPlayer(out PlayerCore _))
            {
                return;
            }

            SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true, true);
            SaveFile.CurrentSave.GameState.SetAtCurrentScene(entranceFlag);
            SaveFile.WriteSave();

            gameObject.SetActive(!disableOnTrigger);
        }
    }
}
