using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.VespaIO;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
    [PublicAPI]
    public class PlayerEquipment : MonoBehaviour
    {
        /// <summary>
        /// Slot i reads button i, and the length (10) also sizes equipmentGroups.
        /// </summary>
        private static readonly int[] ItemInputLookup = new[]
        {
            // Update comment in inputs when changing this
            RInput.Equip1, RInput.Equip2, RInput.Equip3,
            RInput.Equip4, RInput.Equip5, RInput.Equip6,
            RInput.Equip7, RInput.Equip8, RInput.Equip9,
            RInput.Equip10
        };
        
        /// <summary>
        /// The transform that all purchasables are parented to, and act as a part of the equipment tree.
        /// </summary>
        public Transform EquipmentTransform => equipmentTransform;

        /// <summary>
        /// The full list of runtime-defined equipments.
        /// </summary>
        /// <remarks>Note that these equipment are copies, and that the BaseEquipment were used to define the copies and will never be modified. </remarks>
        public Equipment[] Equipment { get; private set; } = Array.Empty<Equipment>();

        /// <summary>
        /// The local entries that are set and managed down at the equipment-level.
        /// Entries placed here are not synced to the save file's inventory (and thus are not persistent).
        /// </summary>
        /// <remarks>This can be used to store runtime-specific equipment items (e.g. debug equipment).</remarks>
        public Dictionary<string, SaveDataPlayerInventory.Entry> LocalEntries { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True if the player's equipment are forced to be disarmed.
        /// In this state, the player cannot use their equipment at all.
        /// </summary>
        public bool Disarmed { get; private set; }

        [SerializeField] private Transform equipmentTransform;

        [Tooltip("A set of available equipments to initialize for the player.\n\n" +
                 "Defines the equipment that the player can possibly use in this scene, depending on their ownership of such equipment.")]
        [SerializeField] private PlayerEquipmentConfig config;
        [Tooltip("A set of equipment overrides that will *replace* equipment from the `config`.\n\n" +
                 "Emphasis on replace: this will *not* introduce new equipment to the set. It will exclusively " +
                 "overwrite equipment that are loaded from the `config`.")]
        [SerializeField] private PlayerEquipmentConfig overrideConfig;
        
        // The "actual" current index, when `Disarmed`, may be stored off in `disarmIndex`.
        private readonly Dictionary<string, int> keyToArrayLookup = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// -1 means nothing is equipped.
        /// </summary>
        private int currentIndex = -1;
        
        private Player player;
        private PlayerCore playerCore;

        // Disarm system - Tracks UI opening/closing/focusing to disarm the player's equipment
        private bool isLocallyDisarmed;
        /// <summary>
        /// While disarmed, this holds the index to restore when the disarm ends.
        /// </summary>
        private int disarmIndex = -1;
        /// <summary>
        /// Every active disarm identifier lives here. Only those given a duration also have a
        /// timer.
        /// </summary>
        private readonly HashSet<object> disarmObjects = new();
        private readonly Dictionary<object, float> disarmTimers = new();

        /// <summary>
        /// The underlying equipment system of equipment groupings.
        /// These are structured by key input groupings. This means that all equipment are guaranteed to have a region, and thus its key input.
        /// This *mostly* is relevant whenever querying next/prev.
        /// </summary>
        private readonly List<Equipment>[] equipmentGroups = new List<Equipment>[ItemInputLookup.Length];

        /// <summary>
        /// Reused scratch list, so timers can be removed while their keys are being walked.
        /// </summary>
        private readonly List<object> dirtyTimers = new();

        private bool ShouldDisarm => !GameContext.CanUseEquipment || playerCore.Transformation.Active || isLocallyDisarmed;

        private void Awake()
        {
            playerCore = GetComponent<PlayerCore>();
            for (int i = 0; i < equipmentGroups.Length; i++)
            {
                equipmentGroups[i] = new List<Equipment>();
            }

            // Runs before Start reads the save. currentIndex is still -1 here, so loading equips
            // nothing.
            LoadConfig(config, overrideConfig);
        }

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
            
            // The saved index may be stale. It is wrapped by modulo, and if it still can't be
            // equipped the first entry is tried.
            if (!SetActiveEquipmentByArrayIndex(SaveFile.CurrentSave.Inventory.lastEquipmentIndex))
            {
                SetActiveEquipmentByArrayIndex(0);
            }
        }

        private void Update()
        {
            if (playerCore.ControlEnabled)
            {
                ProcessInput();
            }

            // Timers tick first so an expired one is released this frame. EvaluateDisarm then
            // picks up changes in GameContext or the transformation.
            UpdateDisarmTimers();
            EvaluateDisarm();
        }

        private void LateUpdate()
        {
            // Only the view yaw is applied, so equipment stays level.
            equipmentTransform.transform.rotation = Quaternion.Euler(0, playerCore.Viewer.PlayerRotation, 0);
        }

        private void ProcessInput()
        {
            // Next/previous take priority over slot keys, and at most one selection happens per
            // frame.
            if (player.GetButtonDown(RInput.NextEquipment))
            {
                NextEquipment();
                return;
            }
            
            if (player.GetButtonDown(RInput.PreviousEquipment))
            {
                PreviousEquipment();
                return;
            }

            // Process equips
            for (int i = 0; i < ItemInputLookup.Length; i++)
            {
                if (player.GetButtonDown(ItemInputLookup[i]))
                {
                    SetActiveEquipmentByGroupIndex(i);
                    return;
                }
            }
        }

        // Region: Core Controls

        /// <summary>
        /// Resets all equipment to "off."
        /// Does not change the "current equipment" flag.
        /// </summary>
        public void ClearActiveEquipment()
        {
            // Resetting to -1 means any later request is never rejected as "already current".
            currentIndex = -1;
            foreach (var equipment in Equipment)
            {
                equipment.SetActive(false, this);
            }
        }

        /// <summary>
        /// Sets active equipment by a given input group.
        /// (Keys, cause they can be weird)
        /// </summary>
        public bool SetActiveEquipmentByGroupIndex(int index)
        {
            // Returns false for an out-of-range or empty group.
            if (index < 0 || index >= equipmentGroups.Length)
            {
                return false;
            }
            
            if (equipmentGroups[index].Count == 0)
            {
                return false;
            }
            
            // Stays -1 when the current equipment isn't in this group, so the search starts at
            // group position 0.
            int startIndex = -1;
            List<Equipment> group = equipmentGroups[index];
            
            // Find the index of the current equipment in this group (if provided)
            for (int i = 0; i < group.Count; i++)
            {
                var equipment = group[i];
                // int.MinValue as the default means a missing key can never match currentIndex,
                // even when that is -1.
                if (keyToArrayLookup.GetValueOrDefault(equipment.Key, int.MinValue) == currentIndex)
                {
                    startIndex = i;
                }
            }
            
            // Find the next equipment after the given index, wrapping around the group
            for (int i = 1; i <= group.Count; i++)
            {
                // Example: 3 entries with the current one at position 1 tries positions 2, 0, then
                // 1. If only the current one can equip, the call below returns false.
                int groupIndex = (startIndex + i) % group.Count;
                if (group[groupIndex].CanEquip)
                {
                    return SetActiveEquipmentByKey(group[groupIndex].Key);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets active equipment by Equipment array index.
        /// </summary>
        /// <returns>True if the equipment was equipped. False otherwise.</returns>
        public bool SetActiveEquipmentByArrayIndex(int index)
        {
            if (Equipment.Length == 0 || index < 0)
            {
                return false;
            }

            // Wraps oversized indices. With 4 entries, index 6 becomes 2.
            index %= Equipment.Length;
            
            // Re-selecting the current equipment, or one that can't equip, returns false and
            // changes nothing.
            if (currentIndex == index || !Equipment[index].CanEquip)
            {
                return false;
            }

            // While disarmed, only the choice is recorded, and true is returned even though
            // nothing is activated or saved.
            if (Disarmed)
            {
                disarmIndex = index;
                return true;
            }

            currentIndex = index;
            // Persisted only when the equipment is actually switched on.
            SaveFile.CurrentSave.Inventory.lastEquipmentIndex = index;

            for (int i = 0; i < Equipment.Length; i++)
            {
                // Deactivates every other entry, so at most one is active.
                Equipment[i].SetActive(i == index, this);
            }
            return true;
        }

        /// <summary>
        /// Sets active equipment by Equipment key.
        /// </summary>
        /// <returns>True if the equipment was found and was equipped. False otherwise.</returns>
        public bool SetActiveEquipmentByKey(string key)
        {
            if (keyToArrayLookup.TryGetValue(key, out int index))
            {
                return SetActiveEquipmentByArrayIndex(index);
            }
            
            Debug.LogWarning($"Tried to set active equipment but no equipment found with key: {key}");
            return false;
        }

        public bool GetIsCurrentEquipment(string key)
        {
            // False while disarmed, even for the desired equipment.
            return keyToArrayLookup.TryGetValue(key, out int index) && currentIndex == index && !Disarmed;
        }

        /// <returns>A reference to the current player equipment</returns>
        [CanBeNull]
        public Equipment GetCurrentEquipment()
        {
            // InBounds also rejects -1 (nothing equipped).
            if (Disarmed || Equipment.InBounds(currentIndex) == false)
            {
                return null;
            }

            return Equipment[currentIndex];
        }

        /// <summary>
        /// Returns true if the provided key is the currently desired equipment. This is distinct from checking if the equipment is active,
        /// which will return false when the <see cref="Disarmed"/> flag is true. 
        /// </summary>
        public bool GetIsDesiredEquipment(string key)
        {
            if (keyToArrayLookup.TryGetValue(key, out int index))
            {
                if (Disarmed)
                {
                    return disarmIndex == index;
                }

                return currentIndex == index;
            }

            return false;
        }
        
        public bool TryGetEquipment(string key, out Equipment equipment)
        {
            if (keyToArrayLookup.TryGetValue(key, out int index))
            {
                // Returns the entry regardless of CanEquip or disarm state.
                equipment = Equipment[index];
                return true;
            }

            equipment = null;
            return false;
        }
        
        /// <summary>
        /// Gets a flag indicating if the provided equipment can be currently used.
        /// </summary>
        /// <param name="equipmentKey">The equipment key</param>
        public bool GetCanEquip(string equipmentKey)
        {
            return !Disarmed && TryGetEquipment(equipmentKey, out Equipment equipment) && equipment.CanEquip;
        }

        // Region: Local equip system

        /// <summary>
        /// Returns true if the provided <paramref name="equipKey"/> exists within the local equip entry.
        /// </summary>
        public bool HasLocalEquipment(string equipKey)
        {
            return LocalEntries.ContainsKey(equipKey);
        }
        
        /// <summary>
        /// Adds an equipment to the core.
        /// </summary>
        [VespaCommand("local_equipment_grant", Cheat = true)]
        public void GrantLocalEquipment(string equipKey)
        {
            if (!LocalEntries.ContainsKey(equipKey))
            {
                // Unknown keys are still added, with the literal text "null" as the item
                // reference.
                string itemReference = "null";
                if (keyToArrayLookup.TryGetValue(equipKey, out int index))
                {
                    itemReference = Equipment[index].ItemReference;
                }
                
                // Keys are case-insensitive, and granting a key already present does nothing.
                LocalEntries.Add(equipKey, new SaveDataPlayerInventory.Entry(itemReference, 1));
            }
        }
        
        /// <summary>
        /// Removes an equipment from the core.
        /// </summary>
        [VespaCommand("local_equipment_revoke", Cheat = true)]
        public void RevokeLocalEquipment(string equipKey)
        {
            if (LocalEntries.ContainsKey(equipKey))
            {
                LocalEntries.Remove(equipKey);
            }
        }

        public void NextEquipment()
        {
            // Starting from -1 makes the first candidate index 0. If nothing can equip, the final
            // call rejects the index, and an empty array is rejected outright.
            int index = currentIndex;
            for (int i = 0; i < Equipment.Length; i++)
            {
                index = (index + 1) % Equipment.Length;
                if (Equipment[index].CanEquip)
                {
                    break;
                }
            }
            SetActiveEquipmentByArrayIndex(index);
        }
        
        public void PreviousEquipment()
        {
            int index = this.currentIndex;
            for (int i = 0; i < Equipment.Length; i++)
            {
                // Adding Length keeps the operand non-negative, since C# % keeps the sign. With 3
                // entries and currentIndex 0, this gives (0+3-1)%3 = 2.
                index = (index + Equipment.Length - 1) % Equipment.Length;
                if (Equipment[index].CanEquip)
                {
                    break;
                }
            }
            SetActiveEquipmentByArrayIndex(index);
        }

        // Region: Disarm System

        private void EvaluateDisarm()
        {
            bool shouldDisarm = ShouldDisarm;
            // Acts only on a change of state, so disarmIndex is captured once per disarm.
            if (Disarmed == shouldDisarm)
            {
                return;
            }

            Disarmed = shouldDisarm;
            if (shouldDisarm)
            {
                // Must be read before ClearActiveEquipment sets currentIndex to -1.
                disarmIndex = currentIndex;
                ClearActiveEquipment();
            }
            else
            {
                // Disarmed is already false here, so this actually equips. If disarmIndex is -1,
                // nothing is equipped.
                SetActiveEquipmentByArrayIndex(disarmIndex);
            }
        }
        
        private void UpdateDisarmTimers()
        {
            dirtyTimers.Clear();
            // The keys are copied because UnsetDisarm removes entries from disarmTimers during the
            // walk below.
            foreach (var key in disarmTimers.Keys)
            {
                dirtyTimers.Add(key);
            }

            foreach (var dirtyKey in dirtyTimers)
            {
                // A duration of 0 is released on the next Update.
                disarmTimers[dirtyKey] -= Time.deltaTime;
                if (disarmTimers[dirtyKey] <= 0f)
                {
                    UnsetDisarm(dirtyKey);
                }
            }
        }
        
        /// <summary>
        /// Forces the player to be disarmed.
        /// </summary>
        /// <param name="identifier">The object identifying the force-disarm. This is what will be using to unset the disarm.</param>
        /// <param name="duration">The duration of the disarm (in seconds). Passing in negative will assume indefinite disarm.</param>
        public void SetDisarm([NotNull] object identifier, float duration = -1f)
        {
            // A repeated identifier counts once. Each call replaces its timer, so a negative
            // duration turns a timed disarm into an indefinite one.
            disarmObjects.Add(identifier);
            disarmTimers.Remove(identifier);
            if (duration >= 0)
            {
                disarmTimers[identifier] = duration;
            }

            isLocallyDisarmed = disarmObjects.Count > 0;

            EvaluateDisarm();
        }

        /// <summary>
        /// Removes force-disarm.
        /// </summary>
        public void UnsetDisarm([NotNull] object identifier)
        {
            // An unknown identifier changes nothing except re-evaluating the disarm.
            disarmTimers.Remove(identifier);
            disarmObjects.Remove(identifier);

            isLocallyDisarmed = disarmObjects.Count > 0;

            EvaluateDisarm();
        }
        
        /// <summary>
        /// Loads a new config into the system.
        /// Any previously equipped equipment are lost. For basic cases, this is used at awake,
        /// but it may be useful to call this at other points in the game if the player
        /// gains new equipment that could overwrite the base equipment slots.
        /// </summary>
        /// <param name="primarySet">Preferably non-null. A dictionary keeping track of every equipment object</param>
        /// <param name="overrideSet">Optional. Will replace equipment defined in the primary set</param>
        public void LoadConfig([CanBeNull] PlayerEquipmentConfig primarySet, [CanBeNull] PlayerEquipmentConfig overrideSet)
        {
            // The key is kept rather than the index, because the reloaded array may order entries
            // differently.
            int oldIndex = Disarmed ? disarmIndex : currentIndex;
            // With no match, FirstOrDefault yields a default pair whose Key is null.
            string oldKey = keyToArrayLookup.FirstOrDefault(pair => pair.Value == oldIndex).Key;
            
            ClearActiveEquipment();
                            
            // Clean existing objects
            foreach (var equipment in Equipment)
            {
                equipment.Delete();
            }
            // Emptied before copying, so a null primarySet leaves no equipment at all.
            Equipment = Array.Empty<Equipment>();
            
            foreach (var group in equipmentGroups)
            {
                group.Clear();
            }
            keyToArrayLookup.Clear();

            // Copy from primary and store array index lookup
            if (primarySet)
            {
                // Dictionary.Add throws on duplicate keys, compared case-insensitively, so keys in
                // the primary set must be unique.
                Equipment = primarySet.GetEquipmentDeepCopy(this);
                for (int i = 0; i < Equipment.Length; i++)
                {
                    keyToArrayLookup.Add(Equipment[i].Key, i);
                }
            }
            
            // Override specified equipment
            if (primarySet && overrideSet)
            {
                var overrideEquipment = overrideSet.GetEquipmentDeepCopy(this);
                foreach (var equipment in overrideEquipment)
                {
                    if (keyToArrayLookup.TryGetValue(equipment.Key, out int index))
                    {
                        Equipment[index] = equipment;
                    }
                }
            }

            // Set up equipment group lookup
            foreach (var equipment in Equipment)
            {
                // Out-of-range groups are clamped, for example 15 to 9 and -2 to 0.
                int clampedIndex = Mathf.Clamp(equipment.SelectionGroup, 0, equipmentGroups.Length-1);
                equipmentGroups[clampedIndex].Add(equipment);
            }
            
            // Set the active equipment back to the old desired equipment
            if (oldIndex >= 0)
            {
                if (!string.IsNullOrWhiteSpace(oldKey))
                {
                    // If the key is gone from the new set, this logs a warning and equips nothing.
                    // While disarmed, it only records disarmIndex.
                    SetActiveEquipmentByKey(oldKey);
                }
                else
                {
                    // Falls back to the first entry when the old index had no key.
                    SetActiveEquipmentByArrayIndex(0);
                }
            }
        }
    }
}
