/*
 * Stores the taxi driver's state as bit flags in the save under one key, and reads BrightSide when
 * nothing is saved. Callers set or clear flags through SetFlagsValue. The save is written, and
 * StateChanged is raised with the full new set, only when the stored value actually changes.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public static class UncannyTaxiState
    {
        private const string TaxiSaveStateKey = "USBright_TaxiDriver_SaveStateFlags";
        private const TaxiDriverFlags DefaultValue = TaxiDriverFlags.BrightSide;
        
        /// <summary>
        /// Event when the flag state changes with the new value
        /// </summary>
        public static event Action<TaxiDriverFlags> StateChanged = _ => {};
        
        [PublicAPI, Flags]
        public enum TaxiDriverFlags
        {
            None  = 0 << 0,
            HasHead = 1 << 0,
            BrightSide = 1 << 1,
            Crushed = 1 << 2,
            
            All   = HasHead | BrightSide | Crushed
        }

        public static void SetFlagsValue(TaxiDriverFlags flags, bool value)
        {
            if (value) SetFlags(flags);
            else UnsetFlags(flags);
        }

        private static void SetFlags(TaxiDriverFlags flags)
        {
            TaxiDriverFlags before = GetStateFlags();
            // For example, stored BrightSide (2) plus HasHead (1) gives 3. Adding a flag that is
            // already present leaves the value unchanged, so nothing is written or raised.
            TaxiDriverFlags after = before | flags;
            if (after == before) return;

            WriteFlags(after);
            StateChanged(after);
        }

        private static void UnsetFlags(TaxiDriverFlags flags)
        {
            TaxiDriverFlags before = GetStateFlags();
            TaxiDriverFlags after = before & ~flags;
            if (after == before) return;

            WriteFlags(after);
            StateChanged(after);
        }

        /// <summary>
        /// Flags are saved as a plain int and cast back on read, so any stored bits come back as
        /// they are.
        /// </summary>
        private static void WriteFlags(TaxiDriverFlags value) => SaveFile.CurrentSave.SetStruct(DataType.Generic, TaxiSaveStateKey, (int)value, true);

        public static TaxiDriverFlags GetStateFlags() => 
            (TaxiDriverFlags) SaveFile.CurrentSave.GetStruct(DataType.Generic, TaxiSaveStateKey, (int) DefaultValue);
    }
}
