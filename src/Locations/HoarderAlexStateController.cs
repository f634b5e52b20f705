/*
 * Replays Alex's death state from the save when the scene starts and records it when a death
 * happens during play. Each death path fires the shared alexDeadGeneral event followed by its own
 * specific event.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    /// <summary>
    /// Manages the cutscenes that occur if/when Alex is killed during the Second Visit
    /// </summary>
    [PublicAPI]
    public class HoarderAlexStateController : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private UnityEvent alexDeadGeneral;
        
        [Space]
        [Header("Specific")]
        [SerializeField] private UnityEvent deadByExplosion;
        [SerializeField] private UnityEvent deadByNegligence;
        
        private const string SaveKeyExplode = "AlexDead";
        private const string SaveKeyNeglected = "AlexDeadNeglected";
        private const string EntranceFlag = "Medallion";

        private void Start()
        {
            // The explosion flag is checked first and returns, so if both flags are set only the
            // explosion events run.
            if(SaveFile.CurrentSave.GetValue(DataType.Generic, SaveKeyExplode, false))
            {
                alexDeadGeneral.Invoke();
                deadByExplosion.Invoke();
                return;
            }

            if(SaveFile.CurrentSave.GetValue(DataType.Generic, SaveKeyNeglected, false))
            {
                alexDeadGeneral.Invoke();
                deadByNegligence.Invoke();
                return;
            }
        }

        public void AlexExplode()
        {
            alexDeadGeneral.Invoke();
            deadByExplosion.Invoke();

            // Events fire on every call, but setting the flag and writing the save with the
            // entrance flag happen only the first time, so repeated calls do not rewrite the save.
            if(!SaveFile.CurrentSave.GetValue(DataType.Generic, SaveKeyExplode, false))
            {
                SaveFile.CurrentSave.SetStruct(DataType.Generic, SaveKeyExplode, true);
                SaveFile.WriteSaveWithEntrance(EntranceFlag);
            }
        }

        public void AlexNeglect()
        {
            alexDeadGeneral.Invoke();
            deadByNegligence.Invoke();
            
            // Same once-only save as AlexExplode, under the neglect key.
            if(!SaveFile.CurrentSave.GetValue(DataType.Generic, SaveKeyNeglected, false))
            {
                SaveFile.CurrentSave.SetStruct(DataType.Generic, SaveKeyNeglected, true);
                SaveFile.WriteSaveWithEntrance(EntranceFlag);
            }
        }
    }
}
