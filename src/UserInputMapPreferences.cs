using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Holds one override set per Rewired controller type; only the four sets are serialized, each
    /// set's lookups being rebuilt at runtime.
    /// </summary>
    [Serializable]
    public class UserInputMapPreferences
    {
        [JsonProperty] private OverrideSet keyboardOverrideSet = new OverrideSet();
        [JsonProperty] private OverrideSet mouseOverrideSet = new OverrideSet();
        [JsonProperty] private OverrideSet joystickOverrideSet = new OverrideSet();
        [JsonProperty] private OverrideSet customOverrideSet = new OverrideSet();

        /// <summary>
        /// Every method that takes a controller type routes through here, so a new controller type
        /// must be added here as well as in LoadOverride and GetController, or it throws.
        /// </summary>
        public OverrideSet GetSet(ControllerType controllerType)
        {
            switch (controllerType)
            {
                case ControllerType.Keyboard:
                    return keyboardOverrideSet;
                case ControllerType.Mouse:
                    return mouseOverrideSet;
                case ControllerType.Joystick:
                    return joystickOverrideSet;
                case ControllerType.Custom:
                    return customOverrideSet;
                default:
                    throw new ArgumentOutOfRangeException(nameof(controllerType), controllerType, null);
            }
        }


        /// <summary>
        /// Load all input maps onto the rewired system.
        /// </summary>
        public void LoadAllMaps()
        {
            LoadMap(ControllerType.Keyboard);
            LoadMap(ControllerType.Mouse);
            LoadMap(ControllerType.Joystick);
            LoadMap(ControllerType.Custom);
        }

        /// <summary>
        /// Loads the given control map type into the rewired system.
        /// </summary>
        public void LoadMap(ControllerType controllerType)
        {
            // Returns quietly before Rewired is initialized, so calling this too early applies
            // nothing and must be repeated once Rewired is ready.
            if (ReInput.isReady == false) return;
            Player.ControllerHelper controllers = ReInput.players.GetPlayer(0).controllers;
            // Defaults are reloaded first so that overrides always apply to a clean map; applying
            // onto an already overridden map would stack old bindings.
            controllers.maps.LoadDefaultMaps(controllerType);
            // Pruning inside LoadIntoMap may drop stored overrides, so loading can change what is
            // saved next.
            GetSet(controllerType).LoadIntoMap(controllers, controllerType);
        }

        /// <summary>
        /// Determines the targeted partial of an input action bind.
        /// </summary>
        public static ElementTargetType GetElementTarget(ActionElementMap map, InputAction action)
        {
            // A null action is treated as a button, so overrides for actions missing from the
            // mapping still compare equal to one another here.
            if (action == null || action.type == InputActionType.Button)
            {
                // Only full axis and axis semi splits make any sense.
                return ElementTargetType.Button;
            }

            // The button check comes before the axis range because a button bound to an axis
            // action has no useful range of its own; only its pole decides the half.
            if (map.elementType == ControllerElementType.Button)
            {
                // A button drives one half of the axis, depending on its contribution.
                if (map.axisContribution != Pole.Positive)
                {
                    return ElementTargetType.NegativeSplit;
                }

                return ElementTargetType.PositiveSplit;
            }

            // Axis elements target either the full axis or one half of it.
            return map.axisRange switch
            {
                AxisRange.Full => ElementTargetType.FullAxis,
                AxisRange.Positive => ElementTargetType.PositiveSplit,
                AxisRange.Negative => ElementTargetType.NegativeSplit,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Determines the targeted partial of an input action bind.
        /// </summary>
        public static ElementTargetType GetElementTarget(SerializedActionElementMap map, InputAction action)
        {
            // Must give the same result as the ActionElementMap overload, since CreateOverride and
            // LoadOverride compare targets taken from different map types.
            if (action == null || action.type == InputActionType.Button)
            {
                // Only full axis and axis semi splits make any sense.
                return ElementTargetType.Button;
            }

            if (map.ElementType == ControllerElementType.Button)
            {
                // A button drives one half of the axis, depending on its contribution.
                if (map.AxisContribution != Pole.Positive)
                {
                    return ElementTargetType.NegativeSplit;
                }

                return ElementTargetType.PositiveSplit;
            }

            // Axis elements target either the full axis or one half of it.
            return map.AxisRange switch
            {
                AxisRange.Full => ElementTargetType.FullAxis,
                AxisRange.Positive => ElementTargetType.PositiveSplit,
                AxisRange.Negative => ElementTargetType.NegativeSplit,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Determines the targeted partial of an input action bind.
        /// </summary>
        public static ElementTargetType GetElementTarget(ElementAssignment assignment, InputAction action)
        {
            // Mirrors the other two overloads for assignments built in LoadOverride, so all three
            // must change together.
            if (action == null || action.type == InputActionType.Button)
            {
                // Only full axis and axis semi splits make any sense.
                return ElementTargetType.Button;
            }

            if (assignment.type == ElementAssignmentType.Button || assignment.type == ElementAssignmentType.KeyboardKey)
            {
                // A button drives one half of the axis, depending on its contribution.
                if (assignment.axisContribution != Pole.Positive)
                {
                    return ElementTargetType.NegativeSplit;
                }

                return ElementTargetType.PositiveSplit;
            }

            // Other assignments target either the full axis or one half of it.
            return assignment.axisRange switch
            {
                AxisRange.Full => ElementTargetType.FullAxis,
                AxisRange.Positive => ElementTargetType.PositiveSplit,
                AxisRange.Negative => ElementTargetType.NegativeSplit,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Specifies which partial input an action map targets.
        /// </summary>
        public enum ElementTargetType
        {
            Button,
            FullAxis,
            PositiveSplit,
            NegativeSplit
        }

        /// <summary>
        /// A group of overrides, assigning to an overriding state essentially on one particular device.
        /// </summary>
        [Serializable]
        public class OverrideSet
        {
            /// <summary>
            /// The only persisted state; every dictionary and set below is scratch data rebuilt
            /// from this list.
            /// </summary>
            [JsonProperty] private List<SerializedActionElementMap> overrides = new List<SerializedActionElementMap>();
            /// <summary>
            /// Keyed by action id; RebuildIfDirty refills it whenever setDirty is set.
            /// </summary>
            [JsonIgnore] private readonly Dictionary<int, List<SerializedActionElementMap>> lookup =
                new Dictionary<int, List<SerializedActionElementMap>>();
            /// <summary>
            /// Scratch lookup shared by both pruning passes, keyed by action id in one and by
            /// element id in the other; each pass clears it first.
            /// </summary>
            [JsonIgnore] private readonly Dictionary<int, List<SerializedActionElementMap>> operationLookup =
                new Dictionary<int, List<SerializedActionElementMap>>();
            [JsonIgnore] private readonly HashSet<SerializedActionElementMap> discardList =
                new HashSet<SerializedActionElementMap>();
            [JsonIgnore] private readonly HashSet<int> deleteList = new HashSet<int>();

            /// <summary>
            /// Starts true so the first query after deserialization builds the lookup from the
            /// loaded list.
            /// </summary>
            [JsonIgnore] private bool setDirty = true;

            /// <summary>
            /// Whether this set has an override for a certain action and element type.
            /// </summary>
            public bool HasOverride(InputAction action, ElementTargetType targetType)
            {
                RebuildIfDirty();
                // Lookup lists are cleared rather than removed, so an empty list for an action can
                // remain and Any then returns false.
                return lookup.TryGetValue(action.id, out List<SerializedActionElementMap> list) && list.Any(map =>
                {
                    // Check if the override targets the right sort of action.
                    ElementTargetType mapTarget = GetElementTarget(map, action);
                    return map.ActionId == action.id && targetType == mapTarget;
                });
            }

            /// <summary>
            /// Create an override on this set from an action element map.
            /// </summary>
            public void CreateOverride(ActionElementMap actionElementMap)
            {
                // Marked dirty at the start because both branches below change the list.
                setDirty = true;

                SerializedActionElementMap newMap = new SerializedActionElementMap();
                newMap.Write(actionElementMap);
                
                // Match by action & type in order to remove redundancies, i.e. overrides on the same device to the same target
                foreach (var map in overrides.Where(map =>
                             {
                                 if (map.ActionId != actionElementMap.actionId) return false;
                                 
                                 // X-axis half split on Action A
                                 //   and
                                 // X-axis half split on Action A
                                 //      Same
                                 
                                 InputAction action = ReInput.mapping.GetAction(map.ActionId);
                                 // Targets are compared under the stored map's action; the new map
                                 // shares the action id, so both sides use the same action.
                                 return GetElementTarget(newMap, action) == GetElementTarget(map, action);
                             }))
                {
                    // The replaced override moves to the end of the list, so it wins over an older
                    // override on the same element.
                    overrides.Remove(map);
                    overrides.Add(newMap);
                    Preferences.FireUpdate(PreferenceCategory.ControlMaps);
                    return;
                }

                overrides.Add(newMap);
                Preferences.FireUpdate(PreferenceCategory.ControlMaps);
            }

            /// <summary>
            /// Removes an override from this set based on the input action and target.
            /// Returns if an element was removed.
            /// </summary>
            public bool RemoveOverride(InputAction action, ElementTargetType targetType)
            {
                // Matches are collected first because removing from overrides while enumerating
                // the Where query would throw.
                discardList.Clear();
                bool removed = false;
                foreach (var map in overrides.Where(map =>
                             {
                                 ElementTargetType mapTarget = GetElementTarget(map, action);
                                 return map.ActionId == action.id && targetType == mapTarget;
                             }))
                {
                    discardList.Add(map);
                }

                foreach (var map in discardList)
                {
                    removed |= overrides.Remove(map);
                    // Once one removal succeeds, removed stays true, so later failed removals
                    // still leave the set dirty.
                    setDirty |= removed;
                }

                discardList.Clear();
                return removed;
            }
            
            /// <summary>
            /// Removes any overrides for an inappropriate action
            /// </summary>
            private void RemoveRedundantActions()
            {
                ClearLookup(operationLookup);
                
                // Walks from the end so RemoveAt leaves the unvisited indices intact, and so the
                // entry nearest the end survives while earlier duplicates go.
                for (int i = overrides.Count - 1; i >= 0; i--)
                {
                    SerializedActionElementMap map = overrides[i];
                    InputAction action = ReInput.mapping.GetAction(map.ActionId);

                    if (action == null || !action.userAssignable)
                    {
                        // If this isn't a legal action to target, discard it
                        overrides.RemoveAt(i);
                        setDirty = true;
                        continue;
                    }

                    if (operationLookup.TryGetValue(map.ActionId, out List<SerializedActionElementMap> mapList))
                    {
                        // So long as a map exists and does not clash with an existing map, it's good. 
                        bool sameTargetDetected = false;
                        foreach (var otherMap in mapList)
                        {
                            if (map.SameActionTarget(otherMap, action))
                            {
                                // Two mappings target the same partial for any given action, one of them is redundant.
                                sameTargetDetected = true;
                                break;
                            }
                        }

                        // Example: with entries [A-positive, B, A-positive], index 2 is kept and
                        // index 0 is removed.
                        if (sameTargetDetected)
                        {
                            // Because Rewired prioritizes input from bottom to top, we remove the top-most mapping.
                            overrides.RemoveAt(i);
                            setDirty = true;
                            continue;
                        }
                    }

                    // Cache Action-distinguished maps for faster read
                    AddToLookup(operationLookup, map, map.ActionId);
                }
            }
            
            /// <summary>
            /// Removes any overrides for identical elements, though this only makes sense if actions of different elements
            /// conflict with one another.
            /// </summary>
            private void RemoveRedundantElements(ControllerType controllerType)
            {
                ClearLookup(operationLookup);
                
                // Runs after RemoveRedundantActions, so two duplicate passes happen on the already
                // pruned list.
                for (int i = overrides.Count - 1; i >= 0; i--)
                {
                    SerializedActionElementMap map = overrides[i];
                    InputAction action = ReInput.mapping.GetAction(map.ActionId);

                    if (action == null || !action.userAssignable)
                    {
                        // If this isn't a legal action to target, discard it
                        overrides.RemoveAt(i);
                        setDirty = true;
                        continue;
                    }

                    // Keyed by element id, yet SameElement compares key codes for keyboards, so
                    // keyboard duplicates are found only among entries sharing an element id.
                    if (operationLookup.TryGetValue(map.ElementIdentifierId, out List<SerializedActionElementMap> mapList))
                    {
                        // So long as a map exists and does not clash with an existing map, it's good. 
                        bool sameTargetDetected = false;
                        foreach (var otherMap in mapList)
                        {
                            if (map.SameElement(otherMap, controllerType))
                            {
                                // Two mappings target the same element, one of them is redundant.
                                sameTargetDetected = true;
                                break;
                            }
                        }

                        if (sameTargetDetected)
                        {
                            // Because Rewired prioritizes input from bottom to top, we remove the top-most mapping.
                            overrides.RemoveAt(i);
                            setDirty = true;
                            continue;
                        }
                    }

                    // Cache Element-distinguished maps for faster read
                    AddToLookup(operationLookup, map, map.ElementIdentifierId);
                }
            }

            /// <summary>
            /// Loads this set onto the rewired systems
            /// </summary>
            public void LoadIntoMap(Player.ControllerHelper controllers, ControllerType controllerType)
            {
                // Remove redundant actions and elements first.
                RemoveRedundantActions();
                // Both passes must run before loading, because LoadOverride deletes conflicting
                // bindings and applying duplicates would leave only the last one bound.
                RemoveRedundantElements(controllerType);
                
                // Load overrides onto the system
                foreach (var map in overrides)
                {
                    LoadOverride(controllers, map, controllerType);
                }
            }

            /// <summary>
            /// Load a single override onto rewired controllers
            /// </summary>
            private void LoadOverride(Player.ControllerHelper controllers, SerializedActionElementMap map,
                ControllerType controllerType)
            {
                // Get the action affected by the map
                InputAction action = ReInput.mapping.GetAction(map.ActionId);
                if (action == null || !action.userAssignable) return;

                // Get the controller affected by the map
                Controller controller = GetController(controllerType, controllers);
                if (controller == null) return;
                
                // Get the controller element affected by the map
                Controller.Element element = controller.GetElementById(map.ElementIdentifierId);

                // Keyboard assignments carry the key code and modifiers with a full range; other
                // devices pick the button or axis constructor from the element's live type rather
                // than the stored one.
                ElementAssignment assignment = controllerType switch
                {
                    ControllerType.Keyboard => new ElementAssignment(
                        controllerType,
                        map.ElementType,
                        map.ElementIdentifierId,
                        AxisRange.Full,
                        map.KeyCode,
                        map.ModifierKeyFlags,
                        map.ActionId,
                        map.AxisContribution,
                        false),
                    ControllerType.Mouse or ControllerType.Joystick or ControllerType.Custom => element.type ==
                        ControllerElementType.Button
                        ? new ElementAssignment(
                            map.ElementIdentifierId,
                            map.ActionId,
                            map.AxisContribution
                        )
                        : new ElementAssignment(
                            map.ElementIdentifierId,
                            map.AxisRange,
                            map.ActionId,
                            map.AxisContribution),
                    _ => throw new ArgumentOutOfRangeException(nameof(controllerType), controllerType, null)
                };

                ElementTargetType target = GetElementTarget(assignment, action);

                // Applied to every map of this controller type; each gets conflicts removed and
                // one new binding.
                foreach (ControllerMap controllerMap in controllers.maps.GetAllMaps(controllerType))
                {
                    // Ids are collected first and deleted after the scan, because deleting while
                    // enumerating AllMaps would change the collection.
                    deleteList.Clear();
                    foreach (var mapInMap in controllerMap.AllMaps)
                    {
                        InputAction innerAction = ReInput.mapping.GetAction(mapInMap.actionId);
                        if (innerAction == null || !innerAction.userAssignable)
                        {
                            // Bindings for actions the user may not assign are never deleted, even
                            // on the same element.
                            continue;
                        }

                        // There are 2 main approaches for removing redundant keybindings:
                        // Approach one - Map Elements
                        // If a user wants button A to do anything, subsequent applications of action to this button A
                        // will overwrite prior application.
                        // 
                        // Approach two - Action targeting
                        // If a user wants to overwrite the split on button A that originally was something, say, an attack
                        // they can do so.
                        // < Joystick Right - Attack >
                        
                        if (mapInMap.elementIdentifierId == assignment.elementIdentifierId)
                        {
                            // Approach one
                            if (element.type == ControllerElementType.Button || mapInMap.axisRange == assignment.axisRange)
                            {
                                deleteList.Add(mapInMap.id);
                                continue;
                            }
                        }

                        // Approach two
                        if (mapInMap.actionId == assignment.actionId)
                        {
                            // A button action keeps one binding per map, while an axis action
                            // keeps one per half or full axis.
                            if (action.type == InputActionType.Button)
                            {
                                deleteList.Add(mapInMap.id);
                            }
                            else
                            {
                                if (target == GetElementTarget(mapInMap, innerAction))
                                {
                                    deleteList.Add(mapInMap.id);
                                }
                            }
                        }
                    }

                    foreach (var delete in deleteList)
                    {
                        controllerMap.DeleteElementMap(delete);
                    }

                    // Created after the deletes, so the new binding never collides with the
                    // bindings it replaces.
                    controllerMap.CreateElementMap(assignment);
                }
            }

            private static Controller GetController(ControllerType controllerType, Player.ControllerHelper controllers)
            {
                return controllerType switch
                {
                    ControllerType.Keyboard => controllers.Keyboard,
                    ControllerType.Mouse => controllers.Mouse,
                    ControllerType.Joystick => controllers.GetJoystick(),
                    ControllerType.Custom => controllers.GetCustomController(),
                    _ => throw new ArgumentOutOfRangeException(nameof(controllerType), controllerType, null)
                };
            }

            /// <summary>
            /// Call before using the resultant lookup to ensure the lookup is up-to-date.
            /// </summary>
            public void RebuildIfDirty()
            {
                if (!setDirty) return;
                ClearLookup(lookup);
                
                // Lists are reused after clearing, so order within each action follows the
                // overrides list.
                foreach (var map in overrides)
                {
                    AddToLookup(lookup, map, map.ActionId);
                }

                setDirty = false;
            }

            /// <summary>
            /// Keeps keys and list capacity so rebuilds do not allocate; stale keys remain with
            /// empty lists.
            /// </summary>
            private static void ClearLookup(Dictionary<int, List<SerializedActionElementMap>> dictionary)
            {
                foreach (var list in dictionary.Values)
                {
                    list.Clear();
                }
            }
            
            private static void AddToLookup(IDictionary<int, List<SerializedActionElementMap>> dictionary,
                SerializedActionElementMap map, int key)
            {
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, new List<SerializedActionElementMap>(3));
                }

                dictionary[key].Add(map);
            }
        }

        /// <summary>
        /// In-house implementation of serialization of Rewired's ActionElementMap.
        /// </summary>
        [Serializable]
        public class SerializedActionElementMap
        {
            /// <summary>
            /// Enums are stored as ints so the JSON does not depend on Rewired or Unity types
            /// serializing.
            /// </summary>
            [JsonProperty] private int actionId;
            [JsonProperty] private int elementType;
            [JsonProperty] private int elementIdentifierId;
            [JsonProperty] private int axisRange;
            [JsonProperty] private int keyCode;
            [JsonProperty] private int modifierKeyFlags;
            [JsonProperty] private int axisContribution;

            [JsonIgnore] public int ActionId => actionId;
            [JsonIgnore] public ControllerElementType ElementType => (ControllerElementType)elementType;
            [JsonIgnore] public int ElementIdentifierId => elementIdentifierId;
            [JsonIgnore] public AxisRange AxisRange => (AxisRange)axisRange;
            [JsonIgnore] public KeyCode KeyCode => (KeyCode)keyCode;
            [JsonIgnore] public ModifierKeyFlags ModifierKeyFlags => (ModifierKeyFlags)modifierKeyFlags;
            [JsonIgnore] public Pole AxisContribution => (Pole)axisContribution;

            /// <summary>
            /// Writes the instance from a map.
            /// </summary>
            public void Write(ActionElementMap map)
            {
                // A null map leaves the fields unchanged, so a new instance keeps zeros
                // everywhere.
                if (map == null) return;
                actionId = map.actionId;
                elementType = (int)map.elementType;
                elementIdentifierId = map.elementIdentifierId;
                axisRange = (int)map.axisRange;
                keyCode = (int)map.keyCode;
                modifierKeyFlags = (int)map.modifierKeyFlags;
                axisContribution = (int)map.axisContribution;
            }

            /// <summary>
            /// Whether this map and another targets the same partial for a given action.
            /// </summary>
            public bool SameActionTarget(SerializedActionElementMap other, InputAction action)
            {
                if (actionId != other.actionId) return false;
                return GetElementTarget(this, action) == GetElementTarget(other, action);
            }
            
            /// <summary>
            /// Returns whether this map and another target the exact same element
            /// </summary>
            public bool SameElement(SerializedActionElementMap other, ControllerType controllerType)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard:
                        // On keyboards identity is the key code alone; modifiers are ignored, so
                        // Ctrl+A and A count as the same element.
                        return keyCode == other.keyCode;
                    case ControllerType.Mouse:
                    case ControllerType.Joystick:
                    case ControllerType.Custom:
                        if (elementIdentifierId != other.elementIdentifierId)
                        {
                            return false;
                        }

                        // Only this map's element type is checked: a button matches on id alone,
                        // an axis needs the same range.
                        return ElementType == ControllerElementType.Button || axisRange == other.axisRange;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(controllerType), controllerType, null);
                }
            }
        }
    }
}
