/*
 * Exposes one bool setter per taxi driver flag so each can be wired to UnityEvents. Each setter
 * sets or clears only its own flag in UncannyTaxiState and leaves the others as they are.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    [PublicAPI]
    public class UncannyTaxiStateEmitter : MonoBehaviour
    {
        public void SetStateHasHead(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.HasHead, value);
        }
        
        public void SetStateBrightSide(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.BrightSide, value);
        }

        public void SetStateIsCrushed(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.Crushed, value);
        }
    }
}
