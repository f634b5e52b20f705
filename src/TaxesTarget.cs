/*
 * A currency deposit that TaxesEquipment draws into the save file's inventory one call at a time.
 * Its consume type decides whether the inventory limit applies and whether the deposit runs down.
 * If a child text is present, it shows the remaining amount.
 */
using DG.Tweening;
using LMirman.VespaIO;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class TaxesTarget : MonoBehaviour
    {
        public enum ConsumeType
        {
            Standard,
            IgnoreLimit,
            Unlimited
        }

        [SerializeField]
        [Tooltip("When true this deposit will never be depleted.")]
        private ConsumeType consumeType;

        [SerializeField]
        [Range(1, 500)]
        private int initialCurrencyDeposit = 25;

        private int currencyAmount;

        private TMP_Text debugText;

        public bool CanConsume
        {
            get => (!SaveFile.CurrentSave.Inventory.TaxesAtLimit || consumeType == ConsumeType.IgnoreLimit) &&
                   (currencyAmount > 0 || consumeType == ConsumeType.Unlimited);
        }

        public float CurrencyPercentage
        {
            // Example: 10 of 25 gives 0.4, which the P1 format shows as 40.0%; an Unlimited
            // deposit stays at 100%.
            get => (float)currencyAmount / initialCurrencyDeposit;
        }

        private void Start()
        {
            // Set in Start; until then currencyAmount is 0.
            currencyAmount = initialCurrencyDeposit;
            debugText = GetComponentInChildren<TMP_Text>();
        }

        private void Update()
        {
            if (debugText)
            {
                debugText.text = $"{currencyAmount} ({CurrencyPercentage:P1})\n{consumeType}";
            }
        }

        // Runtime methods

        public bool ConsumeCurrency(int amount = 1)
        {
            if (!CanConsume)
            {
                return false;
            }

            SaveDataPlayerInventory inventory = SaveFile.CurrentSave.Inventory;
            if (consumeType == ConsumeType.Unlimited)
            {
                // Unlimited pays the full amount and never lowers currencyAmount.
                inventory.DepositTaxes(amount);
            }
            else if (consumeType == ConsumeType.IgnoreLimit)
            {
                // The payout is capped by what remains, and whatever DepositTaxes returns is not
                // added back.
                int depositAmount = Mathf.Min(amount, currencyAmount);
                currencyAmount -= depositAmount;
                inventory.DepositTaxes(depositAmount);
            }
            else
            {
                int depositAmount = Mathf.Min(amount, currencyAmount);
                currencyAmount -= depositAmount;

                // Whatever DepositTaxes returns goes back into the deposit. With 3 left and an
                // amount of 5, 3 are paid; if 1 comes back, the deposit ends with 1.
                int remainder = inventory.DepositTaxes(depositAmount);
                currencyAmount += remainder;
            }

            // True means the deposit was able to pay, not that any amount was kept by the
            // inventory.
            return true;
        }
    }
}
