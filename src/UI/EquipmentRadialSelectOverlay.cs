/*
 * Shows a radial wheel for picking equipment and commits the pick when it closes. Open builds a
 * slot-to-equipment layout from the player's equippable items and reuses or instantiates item
 * widgets. It places each widget on the ring by angle, or at the centre for key -1. Layout order
 * is reserved slots first, then fixed preferred slots, then the lowest free slots, with any
 * desired item swapped into the centre. Update runs only while open: it grows the ring, fades in
 * the background, turns mouse or stick input into a cursor and highlights the nearest item,
 * falling back to the centre item. Close passes the highlighted item's key to SetActiveEquipment
 * unless the secondary button cleared it first.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using ObraNex.ENA4.Audio;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    public class EquipmentRadialSelectOverlay : EquipmentSelectOverlay
    {
        #region Editor Fields

        [Header("References")]
        [SerializeField, Required] private GameObject equipmentTemplate = null!;
        /// <summary>
        /// Its sizeDelta is set to ringSize times initialRingScale on Open and eased back to
        /// ringSize in Update; its current rect also scales the cursor position.
        /// </summary>
        [SerializeField, Required] private RectTransform ring = null!;
        /// <summary>
        /// Cursor marker, moved each frame to the clamped input times half the ring's width and
        /// height.
        /// </summary>
        [SerializeField, Required] private RectTransform selectNode = null!;
        [SerializeField, Required] private RectTransform layoutGroup = null!;
        [SerializeField] private Image backgroundImage = null!;

        [Header("Values"), SerializeField, Range(0, 16)]
        private int minimumElements = 8;

        /// <summary>
        /// Fraction of ringSize the ring starts at when opened; 0.3 gives 192 by 192 for the
        /// default 640 by 640.
        /// </summary>
        [SerializeField] private float initialRingScale = 0.3f;

        [SerializeField]
        private Vector2 ringSize = new Vector2(640f, 640f);

        [Header("FMOD Audio Events")]
        [SerializeField]
        private EventReference overlayOpenedEventRef;

        [SerializeField]
        private EventReference overlaySelectEventRef;

        [SerializeField]
        private EventReference overlayCloseEventRef;

        [SerializeField]
        private EventReference overlayCloseWithSelectionEventRef;

        #endregion

        #region Internal Fields

        /// <summary>
        /// Widget pool that only grows; every widget is laid out again on each Open, and unused
        /// ones get null equipment at position 0.
        /// </summary>
        private readonly List<EquipmentRadialSelectItemUI> items = new();
        private Color backgroundColor;
        /// <summary>
        /// Cursor in unit-circle space: mouse deltas accumulate into it, stick input overwrites it,
        /// and it is clamped to length 1 every frame.
        /// </summary>
        private Vector2 input;
        /// <summary>
        /// Set once the stick passes 0.1 and kept until the mouse moves again, so a stick returning
        /// to rest snaps the cursor back to the centre.
        /// </summary>
        private bool useController;

        /// <summary>
        /// Item highlighted last frame; Close commits it, and it is nulled once a pick is committed
        /// or cancelled.
        /// </summary>
        private EquipmentRadialSelectItemUI lastNearest = null!;
        /// <summary>
        /// Widget at the centre (layout key -1), used as the fallback highlight when no ring item
        /// is within reach; it stays null when the layout has no centre entry.
        /// </summary>
        private EquipmentRadialSelectItemUI defaultSelection = null!;
        
        #endregion

        public RectTransform SelectNode => this.selectNode;

        protected override void Awake()
        {
            base.Awake();
            // Captured before Open clears the image to transparent, and used as the colour the
            // fade in Update returns to.
            this.backgroundColor = this.backgroundImage.color;
        }

        public override void Open()
        {
            base.Open();
            this.ring.sizeDelta = this.ringSize * this.initialRingScale;
            this.backgroundImage.color = Color.clear;
            // Cleared so a centre widget from an earlier opening is not kept when the new layout
            // has no -1 entry.
            this.defaultSelection = null!;

            Dictionary<int, Equipment> layout = GetEquipmentLayout();
            int totalEquipment = layout.Count;
            // Grows the pool until it holds at least as many widgets as layout entries and as
            // minimumElements, so the queue below never runs dry; e.g. 10 entries and an empty
            // pool instantiate 10 widgets.
            for (int i = this.items.Count;
                 i < totalEquipment || i < this.minimumElements;
                 i++)
            {
                GameObject g = Instantiate(this.equipmentTemplate, this.layoutGroup);
                this.items.Add(g.GetComponent<EquipmentRadialSelectItemUI>());
            }

            // The canvas display slot count.
            // As structured, nothing should be mapped to a position greater than (or equal to) this count.
            int greatestElement = Mathf.Max(this.minimumElements, (layout.Keys.Count > 0 ? layout.Keys.Max() : 0)+1);
            
            // Map items to positions.
            Queue<EquipmentRadialSelectItemUI> elements = new Queue<EquipmentRadialSelectItemUI>(this.items);

            // Takes the next free widget from the queue, anchors it, and passes SetEquipment its
            // direction as a unit vector, or zero for the centre.
            EquipmentRadialSelectItemUI LayoutEquipment(Equipment? equipment, int position)
            {
                EquipmentRadialSelectItemUI i = elements.Dequeue();

                // Place the object at the center of the wheel if it is marked with a negative value.
                if (position < 0)
                {
                    i.MainRect.anchorMin = new Vector2(0.5f, 0.5f);
                    i.MainRect.anchorMax = new Vector2(0.5f, 0.5f);
                    i.MainRect.anchoredPosition = Vector2.zero;
                    i.SetEquipment(equipment!, Vector2.zero, this);
                    return i;
                }
                
                // Divides the full circle evenly into greatestElement slots, and the Max keeps the
                // divisor at least 1. With 8 slots, position 2 gives π/2 radians.
                float radians = ((float)position / Mathf.Max(greatestElement, 1)) * Mathf.PI * 2f;
                float sin = Mathf.Sin(radians);
                float cos = Mathf.Cos(radians);

                // Sin drives x and cos drives y, so position 0 sits at the top and positions
                // advance clockwise; the π/2 example gives sin 1 and cos 0, an anchor of (1, 0.5)
                // on the middle of the right edge.
                i.MainRect.anchorMin = new Vector2((sin + 1f) / 2f, (cos + 1f) / 2f);
                i.MainRect.anchorMax = new Vector2((sin + 1f) / 2f, (cos + 1f) / 2f);
                i.MainRect.anchoredPosition = Vector2.zero;
                i.SetEquipment(equipment!, new Vector2(sin, cos), this);
                return i;
            }

            foreach (KeyValuePair<int,Equipment> pair in layout)
            {
                EquipmentRadialSelectItemUI itemUI = LayoutEquipment(pair.Value, pair.Key);
                // The -1 key marks the centre widget, which Update uses as its fallback selection.
                if (pair.Key == -1)
                {
                    this.defaultSelection = itemUI;
                }
            }
            
            // Finally, fill in any remaining objects with invalid values.
            while (elements.Count > 0)
            {
                // Each pooled widget is reassigned on every opening; leftovers receive null
                // equipment at position 0.
                LayoutEquipment(null!, 0);
            }

            // At zero input every ring item is 1 away, beyond the 0.65 reach, so the centre item
            // starts highlighted.
            this.useController = false;
            this.input = Vector2.zero;
            
            AudioEvent.PlayOneShotIfDefined(this.overlayOpenedEventRef);
        }

        /// <summary>
        /// Returns a dynamic dictionary of key-value pairs, where the key is the desired equipment slot,
        /// with the exception of the empty slot which is just set to an index of <c>-1</c>.
        /// </summary>
        private Dictionary<int, Equipment> GetEquipmentLayout()
        {
            // Returned empty when there is no PlayerCore, which leaves Open with only pooled
            // widgets to fill.
            Dictionary<int, Equipment> result = new Dictionary<int, Equipment>();
            // Get all equipments.
            if (!PlayerCore.Instance)
            {
                return result;
            }

            // The -1 entry first holds the equipment whose key matches EmptyEquipmentKey, ignoring
            // case, or null when none does.
            Equipment[] toAdd = PlayerCore.Instance.Equipment.Equipment;
            
            // Get the empty overload.
            result[-1] =
                toAdd.FirstOrDefault(equipment => equipment.Key.Equals(EmptyEquipmentKey,
                    StringComparison.OrdinalIgnoreCase));
            
            // Items without a usable reserved slot; they are placed only after every reserved slot
            // is taken, so they cannot claim a reserved position.
            List<Equipment> aimlessAdd = new List<Equipment>();

            // Fixed slots exist only for one to three unreserved items; any other count returns
            // none and leaves all placement to the lowest-free-slot pass.
            static int[] GetPreferredInsertIndices(int listSize)
            {
                if (listSize <= 0 || listSize > 3)
                {
                    return Array.Empty<int>();
                }

                if (listSize == 1)
                {
                    return new[] { 5 };
                }

                if (listSize == 2)
                {
                    return new[] { 3, 7 };
                }

                return new[] { 3, 5, 7 };
            }

            // Primary pass: find items with reserved locations.
            foreach (Equipment equipment in toAdd)
            {
                // The empty equipment is handled through the -1 entry, and non-equippable items
                // are left off the wheel.
                if (equipment.Key.Equals(EquipmentSelectOverlay.EmptyEquipmentKey) || !equipment.CanEquip)
                {
                    continue;
                }

                if (equipment.ReservedRadialLocation >= 0)
                {
                    // TryAdd fails when the slot is already taken; the later item then logs an
                    // error and falls through to the unreserved list instead of being dropped.
                    if (result.TryAdd(equipment.ReservedRadialLocation, equipment))
                    {
                        continue;
                    }

                    
                    Debug.LogError($"There are multiple equipments defined with Reserved Radial Location of value {equipment.ReservedRadialLocation}.");
                }
                // Append the rest to a list for processing later.
                // We need to track these now since they could potentially take available slots that "preferred" equipment should be placed on.
                aimlessAdd.Add(equipment);
            }

            // Secondary pass: add preferred items.
            int preferredIndex = 0;
            int[] countedPreferredIndices = GetPreferredInsertIndices(aimlessAdd.Count);
            foreach (int preferredInsertIndex in countedPreferredIndices)
            {
                if (preferredIndex >= aimlessAdd.Count)
                {
                    break;
                }
                // A taken preferred slot is skipped without advancing preferredIndex, so the same
                // item tries the next slot; e.g. two items with slot 3 reserved put the first at 7
                // and leave the second for the next pass.
                if (result.TryAdd(preferredInsertIndex, aimlessAdd[preferredIndex]))
                {
                    preferredIndex++;
                }
            }

            // Tertiary pass: add remaining non-reserved items.
            int incrementalIndex = 0;
            // Gives each remaining item the lowest free non-negative key, stepping past used
            // slots; in the example above the second item lands on 0 if no reserved item holds it.
            while (preferredIndex < aimlessAdd.Count)
            {
                if (result.TryAdd(incrementalIndex, aimlessAdd[preferredIndex]))
                {
                    preferredIndex++;
                }

                incrementalIndex++;
            }

            // Fourth pass: find desired item and swap into empty slot if present.
            int desired = -1;
            // Finds the first entry whose equipment the player has marked as desired; desired
            // stays -1 when none is.
            foreach (KeyValuePair<int,Equipment> pair in result)
            {
                if (PlayerCore.Instance.Equipment.GetIsDesiredEquipment(pair.Value.Key))
                {
                    desired = pair.Key;
                    break;
                }
            }

            (result[-1], result[desired]) =
                (result[desired], result[-1]);

            // The swap moves the desired item to the centre and the previous centre item to its
            // ring slot, and does nothing when desired is -1. A centre still holding the empty
            // equipment is then removed, leaving no default selection.
            if (result[-1].Key.Equals(
                    EquipmentSelectOverlay.EmptyEquipmentKey, 
                    StringComparison.OrdinalIgnoreCase))
            {
                result.Remove(-1);
            }
            
            return result;
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            // Closing goes through Close, so whatever is highlighted is still committed.
            if (!GameContext.CanOpenOverlay)
            {
                this.Close();
                return;
            }

            // Ring size and background colour ease toward their targets each frame at rates 16 and
            // 12, scaled by Time.deltaTime.
            this.ring.sizeDelta =
                this.ring.sizeDelta.ExponentialDecay(this.ringSize, 16f, Time.deltaTime);
            this.backgroundImage.color =
                this.backgroundImage.color.ExponentialDecay(this.backgroundColor, 12f, Time.deltaTime);

            // Mouse deltas are divided by 250 and accumulated, so 250 units of movement in one
            // direction push the cursor a full radius.
            Vector2 mouseInput = this.player.GetAxis2D(ActionID.LookHMouse, ActionID.LookVMouse) / 250f;
            if (mouseInput.magnitude > 0f)
            {
                this.useController = false;
                this.input += mouseInput;
            }
            
            // The stick is scaled by 1.5, so a deflection of about 0.67 already reaches the rim
            // after clamping.
            Vector2 controllerInput = this.player.GetAxis2D(ActionID.LookH, ActionID.LookV) * 1.5f;
            this.useController = controllerInput.magnitude > 0.1f || this.useController;
            if (this.useController)
            {
                this.input = controllerInput;
            }
            
            // Clamp value before selection detection.
            this.input = Vector2.ClampMagnitude(this.input, 1);
            
            // Cursor should move outward along the ring.
            this.selectNode.anchoredPosition = new Vector2(this.input.x * this.ring.rect.width / 2f,
                this.input.y * this.ring.rect.height / 2f);

            // Reach within which a ring item can take the highlight, in the same unit-circle space
            // as input.
            const float maximumDistance = 0.65f;
                
            // Starting from the centre widget keeps it highlighted whenever no valid item is
            // closer than 0.65.
            EquipmentRadialSelectItemUI nearest = this.defaultSelection;
            float nearestDistance = maximumDistance;
            // Where is evaluated lazily and its lambda reads nearestDistance as the loop lowers
            // it, so each later item must be strictly closer than the current best; the loop
            // therefore ends on the closest valid item within reach.
            foreach (EquipmentRadialSelectItemUI itemUI in this.items.Where(item =>
                         item.IsValid &&
                         Vector2.Distance(this.input, item.InputPosition) < nearestDistance))
            {
                nearest = itemUI;
                nearestDistance = Vector2.Distance(this.input, itemUI.InputPosition);
            }
            
            // Highlighting and the select sound happen only when the nearest item changes, not
            // every frame.
            if (nearest != null && nearest != this.lastNearest)
            {
                nearest.SetSelection(true);
                AudioEvent.PlayOneShotIfDefined(this.overlaySelectEventRef);
            }
            
            if (this.lastNearest != null && nearest != this.lastNearest)
            {
                this.lastNearest.SetSelection(false);
            }
            this.lastNearest = nearest;

            // Close commits lastNearest; the return skips the secondary-button check this frame.
            if (this.lastNearest != null && this.player.GetButtonDown(ActionID.EquipmentUse))
            {
                this.Close();
                return;
            }
            
            if (this.player.GetButtonDown(ActionID.EquipmentUseSecondary))
            {
                // Clearing lastNearest before Close cancels the pick, so Close applies no
                // equipment and plays the plain close sound.
                this.lastNearest?.SetSelection(false);
                this.lastNearest = null;
                this.Close();
            }
        }

        public override void Close()
        {
            base.Close();
            
            // Commits only when something is highlighted and a PlayerCore exists; the highlight is
            // cleared and the with-selection sound played instead of the plain one.
            if (this.lastNearest != null! && PlayerCore.Instance)
            {
                SetActiveEquipment(PlayerCore.Instance.Equipment, this.lastNearest.Equipment.Key);
                this.lastNearest.SetSelection(false);
                this.lastNearest = null!;
                
                AudioEvent.PlayOneShotIfDefined(this.overlayCloseWithSelectionEventRef);
                return;
            }
            
            AudioEvent.PlayOneShotIfDefined(this.overlayCloseEventRef);
        }
        
    }
}
