/*
 * Lays out the taxi scene's objects from three save flags of its own, which are separate from the
 * UncannyTaxiState flags. Start applies the base layout, then the head-granted layout, then the
 * crushed layout, each only if its flag is saved. The public methods apply the same layouts when
 * wired to scene events, and write their flag the first time.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    public class UncannyTaxiStateController : MonoBehaviour
    {
        [SerializeField] private GameObject taxiDriverAlive;
        [SerializeField] private GameObject taxiDriverHeadless;
        [SerializeField] private GameObject operableTaxi;
        [SerializeField] private GameObject driverlessTaxi;
        [SerializeField] private GameObject destroyedTaxi;
        [SerializeField] private GameObject npcFEN;
        [SerializeField] private GameObject taxiMusicTrigger;
        [SerializeField] private GameObject taxiHeadsItem;
        [SerializeField] private GameObject parkourBlocker;

        [Header("Taxidriver Emotional State")] 
        [SerializeField] private System.Collections.Generic.List<Animator> headAnimators = new System.Collections.Generic.List<Animator>();

        [Space]
        [SerializeField] private UnityEvent AdditionalCrushEvents;
    
        private const string TaxiHeadGrantedKey = "USB_TaxiHeadGranted";
        private const string TaxiDestroyedKey = "USB_TaxiDestroyed";
        private const string TaxiPresentInBrightKey = "TaxiPresentInBright";

        private bool TaxiHeadGranted => SaveFile.CurrentSave.GetStruct(DataType.Generic, TaxiHeadGrantedKey, false);
        private bool TaxiDestroyed => SaveFile.CurrentSave.GetStruct(DataType.Generic, TaxiDestroyedKey, false);
        private bool TaxiPresentInBright => SaveFile.CurrentSave.GetStruct(DataType.Generic, TaxiPresentInBrightKey, false);

        /// <summary>
        /// False while no player exists, which hides the alive driver and the operable taxi in the
        /// base layout.
        /// </summary>
        private bool IsTaxiEntrance => PlayerCore.Instance != null && PlayerCore.Instance.Entrance.FlagEquals("Taxi");
    
        // Start is called before the first frame update
        void Start()
        {
            TaxiBaseState();
            if (TaxiHeadGranted)
            {
                HeadGranted();
            }

            // Crushing runs after the head layout so its changes win: HeadGranted turns the
            // operable taxi on, and CrushTaxi turns it back off.
            if (TaxiDestroyed)
            {
                CrushTaxi();
            }
        }

        public void TaxiBaseState()
        {
            // The alive driver and operable taxi appear only when the player arrived through the
            // Taxi entrance. The headless driver and driverless taxi are shown regardless.
            taxiDriverAlive.SetActive(IsTaxiEntrance);
            operableTaxi.SetActive(IsTaxiEntrance);
            taxiDriverHeadless.SetActive(true);
            driverlessTaxi.SetActive(true);
            destroyedTaxi.SetActive(false);
            npcFEN.SetActive(true);
            taxiMusicTrigger.SetActive(false);
        }

        public void CrushTaxi()
        {
            if (!TaxiDestroyed)
            {
                SaveFile.CurrentSave.SetStruct(DataType.Generic, TaxiDestroyedKey, true, true);
            }
            
            // The FEN NPC stays visible after a crush only if the head was never granted.
            npcFEN.SetActive(!TaxiHeadGranted);
            operableTaxi.SetActive(false);
            driverlessTaxi.SetActive(false);
            destroyedTaxi.SetActive(true);
            taxiMusicTrigger.SetActive(false);
            ExchangeTaxiHeadItem();
            // Extra scene reactions run before the parkour blocker is enabled and the head
            // animators are updated.
            AdditionalCrushEvents.Invoke();
            parkourBlocker.SetActive(true);

            foreach (Animator animator in headAnimators)
            {
                // Null entries are skipped, so a removed animator does not stop the loop.
                if (animator != null)
                {
                    animator.SetBool("IsTaxiCrushed", true);
                }
            }
        }

        public void HeadGranted()
        {
            if (!TaxiHeadGranted)
            {
                SaveFile.CurrentSave.SetStruct(DataType.Generic, TaxiHeadGrantedKey, true, true);
            }
            // Unlike the base layout, this shows the alive driver and operable taxi without
            // checking the entrance.
            taxiDriverAlive.SetActive(true);
            taxiDriverHeadless.SetActive(false);
            operableTaxi.SetActive(true);
            driverlessTaxi.SetActive(false);
            destroyedTaxi.SetActive(false);
            npcFEN.SetActive(false);
            taxiMusicTrigger.SetActive(true);
        }

        public void ExchangeTaxiHeadItem()
        {
            // With no heads item assigned, nothing is hidden and the crush still completes.
            if (taxiHeadsItem == null)
            {
                return;
            }
            taxiHeadsItem.SetActive(false);
        }
        
        public void UnlockDriverlessTaxi()
        {
            driverlessTaxi.SetActive(true);
        }

        public void SetTaxiInBright()
        {
            // Only records the flag; this class reads it for nothing beyond this guard.
            if (!TaxiPresentInBright)
            {
                SaveFile.CurrentSave.SetStruct(DataType.Generic, TaxiPresentInBrightKey, true, true);
            }
        }
    }
}
