/*
 * Decides whether something is pending for the player by testing conditions against save data,
 * dialogue variables, inventory, quests and interactable trigger counts, and raises StateChanged
 * when that verdict changes. Each EvaluationGroup holds pending and obstructing Condition lists,
 * and the component's State is true when any group reports pending. Start builds a bitmask of the
 * save areas the conditions read and runs a forced first evaluation so listeners always get an
 * initial value. It then subscribes to save mutations and to the Triggered events of referenced
 * interactables. Later evaluations run only when a save mutation overlaps that mask or a watched
 * interactable fires.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;
using Interactable = ObraNex.ENA4.Interactable;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Only one evaluator may sit on a GameObject, so all its groups live in one evaluationGroups
    /// array.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("ENA/ Interaction Pending/Interaction Pending Evaluator")]
    public sealed class InteractionPendingEvaluator : MonoBehaviour
    {
        #region Public Enums

        /// <summary>
        /// With LINQ, Any over an empty list is false and All over an empty list is true, and
        /// IsGroupPending's empty-list behaviour follows from that.
        /// </summary>
        public enum ConditionStyle
        {
            Any,
            All
        }
        
        /// <summary>
        /// Values are grouped in blocks of ten per category. Unity stores enum fields by integer
        /// value, so renumbering would remap criteria already chosen in serialized conditions.
        /// </summary>
        public enum Criteria
        {
            /// <summary>
            /// Members without an explicit number continue from the previous one, so this is 0 and
            /// DialogueNodeSession is 1.
            /// </summary>
            [InspectorName("[Dialogue Node] Check Run Count on Save File")]
            DialogueNodeSave,
            [InspectorName("[Dialogue Node] Check Run Count this Session")]
            DialogueNodeSession,

            [InspectorName("[Variable] Dialogue Bool")]
            DialogueVariableBool = 10,
            [InspectorName("[Variable] Dialogue Integer")]
            DialogueVariableInt,
            [InspectorName("[Variable] Dialogue Float")]
            DialogueVariableFloat,
            [InspectorName("[Variable] Dialogue String")]
            DialogueVariableString,
            
            [InspectorName("[Inventory] Check Quantity")]
            InventoryHasItemQuantity = 20,

            [InspectorName("[Interactable] Trigger Count")]
            InteractableTriggerCountSum = 30,
            [InspectorName("[Interactable] Trigger Count (Group Min)")]
            InteractableTriggerCountMin,
            [InspectorName("[Interactable] Trigger Count (Group Max)")]
            InteractableTriggerCountMax,
            
            [InspectorName("[Quest] Check Stage")]
            QuestStage = 40,
            [InspectorName("[Quest] Is Objective Complete")]
            QuestObjectiveCompletion,
            [InspectorName("[Quest] Check Objective Progress")]
            QuestObjectiveProgress
        }

        #endregion Public Enums
        
        #region Public Classes

        /// <summary>
        /// One rule set that can mark the evaluator pending. Obstructing conditions are checked
        /// first and can veto the group before the pending conditions are consulted.
        /// </summary>
        [Serializable]
        // ReSharper disable once InconsistentNaming
        public class EvaluationGroup
        {
            /// <summary>
            /// Inspector label only; IsGroupPending never reads it.
            /// </summary>
            [SerializeField]
            [Label("Internal Name")]
            private string name = "Evaluation Group";

            /// <summary>
            /// With the default All style, an empty pending list counts as met, so the group is
            /// pending unless it is obstructed.
            /// </summary>
            [SerializeField]
            private ConditionStyle pendingConditionStyle = ConditionStyle.All;
            [SerializeField]
            [Tooltip("A group of conditions which are evaluated to consider this group pending.")]
            private Condition[] pendingConditions = Array.Empty<Condition>();
            [SerializeField]
            [Tooltip("When true this group will never be pending. Mainly used when you want to disable a group without deleting it outright.")]
            private bool excludeGroup = false;
            
            /// <summary>
            /// With the default Any style, a single met obstructing condition is enough to block
            /// the group.
            /// </summary>
            [SerializeField]
            private ConditionStyle obstructingConditionStyle = ConditionStyle.Any;
            [SerializeField] 
            [Tooltip("A group of conditions which are evaluated to override this group as not pending. Think of these as prerequisites or fulfillment states.")]
            private Condition[] obstructingConditions = Array.Empty<Condition>();

            public Condition[] PendingConditions => pendingConditions;
            public Condition[] ObstructingConditions => obstructingConditions;

            /// <summary>
            /// Lists pending conditions first, then obstructing ones. The evaluator walks this to
            /// build its mutation mask and to collect interactables to listen to, so both lists
            /// must be included.
            /// </summary>
            public IEnumerable<Condition> AllConditions => pendingConditions.Concat(obstructingConditions);

            /// <summary>
            /// Determines if this group is pending or not
            /// </summary>
            /// <returns>true if pending in this group, false otherwise</returns>
            public bool IsGroupPending()
            {
                // An excluded group returns before any condition is evaluated, so none of its
                // save, dialogue or quest lookups run.
                if (excludeGroup)
                {
                    return false;
                }
                
                // === OBSTRUCTING CONDITIONS === //

                // NOTE: Obstructing conditions are inverted such that they evaluate to their opposite outcome when the
                // standard interpretation evaluates to true
                switch (obstructingConditionStyle)
                {
                    case ConditionStyle.Any:
                        // Any over an empty obstructing list is false, so without obstructing
                        // conditions this style never vetoes. Example: C1 unmet and C2 met gives a
                        // non-pending group, whatever the pending conditions say.
                        if (obstructingConditions.Any(obstructingCondition => obstructingCondition.IsConditionMet()))
                        {
                            return false;
                        }

                        break;
                    // All: every obstructing condition must be met to block the group. An empty
                    // obstructing list blocks nothing.
                    case ConditionStyle.All:
                        if (obstructingConditions.Length > 0 && obstructingConditions.All(obstructingCondition => obstructingCondition.IsConditionMet()))
                        {
                            return false;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // === PENDING CONDITIONS === //

                switch (pendingConditionStyle)
                {
                    case ConditionStyle.Any:
                        // An empty pending list never satisfies Any, so such a group can only
                        // become pending through the final check below.
                        if (pendingConditions.Any(pendingCondition => pendingCondition.IsConditionMet()))
                        {
                            return true;
                        }
                        
                        break;
                    case ConditionStyle.All:
                        // All over an empty list is true, so with this style a group with no
                        // pending conditions is pending whenever it was not obstructed above, and
                        // the final check is never reached.
                        if (pendingConditions.All(pendingCondition => pendingCondition.IsConditionMet()))
                        {
                            return true;
                        }
                        
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // === FINAL CHECK === //

                // NOTE: At this point pending conditions are not met. Obstructing conditions are not met.
                // However obstructing conditions may not be defined.
                if (pendingConditions.Length == 0 && obstructingConditions.Length > 0)
                {
                    // Reached only under the Any pending style with an empty pending list, because
                    // the All style would already have returned true. Example: one obstructing
                    // condition that did not block gives true; with no obstructing conditions
                    // either, the result is false.
                    return true;
                }

                // Pending conditions exist but were not satisfied under the chosen style.
                return false;
            }
        }

        /// <summary>
        /// One test against game state. The criteria field selects which of the other fields are
        /// read; the rest are ignored for that criteria.
        /// </summary>
        [Serializable]
        public class Condition
        {
            /// <summary>
            /// Applied after the comparison, so it also flips a failed dialogue variable lookup: a
            /// missing variable gives false, and with inversion it gives true.
            /// </summary>
            [SerializeField]
            [Tooltip("When true, inverts the output of the criteria evaluation")]
            private bool invertOutput;

            [SerializeField]
            [Tooltip("The criteria to evaluate for this condition.")]
            private Criteria criteria;
            /// <summary>
            /// Only criteria with a case in GetTrueState's equality switch honour this.
            /// DialogueVariableBool, DialogueVariableString, QuestStage and
            /// QuestObjectiveCompletion fall through to their usual test.
            /// </summary>
            [SerializeField]
            [Tooltip("For mathematical evaluations: check for just equality rather than greater than or equal to")]
            private bool checkEquality;
            /// <summary>
            /// Compared with &gt;= in the default mode and with == when checkEquality is set, so
            /// the "minimum" wording fits only the default.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum (inclusive) int value of the variable required to evaluate to true")]
            private int dialogueVariableIntValue;
            [SerializeField]
            [Tooltip("The minimum (inclusive) float value of the variable required to evaluate to true")]
            private float dialogueVariableFloatValue;
            /// <summary>
            /// Compared ordinally and case-insensitively, so "Open" matches "open".
            /// </summary>
            [SerializeField]
            [Tooltip("The expected string value of the variable required to evaluate to true")]
            private string dialogueVariableStringValue;
            /// <summary>
            /// May contain null entries. The trigger-count checks substitute 0 for Sum,
            /// int.MaxValue for Min and int.MinValue for Max, so a null never raises a sum, lowers
            /// a minimum or raises a maximum.
            /// </summary>
            [SerializeField]
            [Tooltip("The interactables to be evaluated for Interactable criteria")]
            private Interactable[] interactableTargets;
            /// <summary>
            /// Compared against the sum, minimum or maximum of the targets' TriggerCount, depending
            /// on criteria.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum (inclusive) number of times the interactables")]
            private int interactableTriggerCount;
            [SerializeField]
            [Tooltip("The exact key for the quest to be evaluated for Quest criteria")]
            private string questTarget;
            [SerializeField]
            [Tooltip("The exact key for the objective to be evaluated for Quest criteria")]
            private string questObjectiveTarget;
            [SerializeField]
            [Tooltip("The expected stage for Quest criteria")]
            private SaveDataPlayerQuestData.Stage questExpectedStage;
            /// <summary>
            /// Compared against the objective's Completion value, with &gt;= by default or within
            /// 0.001 when checkEquality is set.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum (inclusive) progress expected for Quest criteria")]
            private float questObjectiveProgress;

            // === Criteria Setting Properties === //

            [SerializeField]
            [Tooltip("The name of the dialogue node to evaluate for DialogueNode criteria")]
            private string dialogueNodeTitle = "Start";
            /// <summary>
            /// Compared against the visit count from either the save-wide or the session node
            /// history, chosen by criteria.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum (inclusive) number of times a dialogue node needs to be run for it to evaluate to true.")]
            private int dialogueNodeRunCount = 1;

            /// <summary>
            /// ValidateVariableNames prepends "$" to this when it is missing.
            /// </summary>
            [SerializeField]
            [Tooltip("The name of the dialogue variable to evaluate for DialogueVariable criteria")]
            private string dialogueVariableName = "$dialogueVariable";

            [SerializeField]
            [Tooltip("The identifier of the item to evaluate for InventoryHasItemQuantity criteria")]
            private string inventoryItemIdentifier = "item_";
            /// <summary>
            /// The default of 1 means "has at least one" in the &gt;= mode.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum (inclusive) number of the item required to evaluate to true")]
            private int inventoryItemQuantity = 1;
            
            // === Criteria Options === //

            private bool IsInteractable
            {
                get
                {
                    // These three criteria are the only ones that read interactableTargets.
                    return criteria == Criteria.InteractableTriggerCountSum ||
                           criteria == Criteria.InteractableTriggerCountMin ||
                           criteria == Criteria.InteractableTriggerCountMax;
                }
            }
            
            /// <summary>
            /// Other criteria expose an empty sequence, so the evaluator never subscribes to
            /// interactables a condition does not read, even if the serialized array still holds
            /// entries.
            /// </summary>
            public IEnumerable<Interactable> Interactables => IsInteractable ? interactableTargets : Enumerable.Empty<Interactable>();
            
            // === Construct Methods === //

            public bool IsConditionMet()
            {
                // The raw comparison is computed first and negated afterwards. Inversion therefore
                // turns >= into <, == into !=, and a failed lookup into true.
                bool trueState = GetTrueState();
                return invertOutput ? !trueState : trueState;
            }

            private bool GetTrueState()
            {
                // Criteria absent from this inner switch leave it without returning and are
                // evaluated by the standard switch below.
                if (checkEquality)
                {
                    switch (criteria)
                    {
                        case Criteria.DialogueNodeSave:
                            return SaveFile.CurrentSave.NodeHistory.GetNodeVisitCount(dialogueNodeTitle) == dialogueNodeRunCount;
                        case Criteria.DialogueNodeSession:
                            return SaveFile.CurrentSave.NodeHistoryThisSession.GetNodeVisitCount(dialogueNodeTitle) == dialogueNodeRunCount;
                        case Criteria.InventoryHasItemQuantity:
                            return Inventory.GetItemCount(inventoryItemIdentifier) == inventoryItemQuantity;
                        case Criteria.DialogueVariableInt:
                            // If TryGetVariable fails, the && yields false without comparing
                            // intValue.
                            return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out int intValue) && intValue == dialogueVariableIntValue;
                        case Criteria.DialogueVariableFloat:
                            // Floats match when they differ by less than 0.001. Example: a target
                            // of 0.5 accepts 0.5004 but not 0.502.
                            return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out float floatValue) && Math.Abs(dialogueVariableFloatValue - floatValue) < 0.001f;
                        case Criteria.InteractableTriggerCountSum:
                            // Example: counts 2 and 5 plus a null target, with a threshold of 7,
                            // give 2 + 5 + 0 = 7, which is true.
                            return interactableTargets.Sum(interactable => interactable != null ? interactable.TriggerCount : 0) == interactableTriggerCount;
                        case Criteria.InteractableTriggerCountMin:
                            // In LINQ, Min and Max throw InvalidOperationException on an empty
                            // sequence, while Sum returns 0. If every entry is null, the minimum
                            // is int.MaxValue.
                            return interactableTargets.Min(interactable => interactable != null ? interactable.TriggerCount : int.MaxValue) == interactableTriggerCount;
                        case Criteria.InteractableTriggerCountMax:
                            // A null counts as int.MinValue so it never becomes the maximum. If
                            // every entry is null, the result is int.MinValue.
                            return interactableTargets.Max(interactable => interactable != null ? interactable.TriggerCount : int.MinValue) == interactableTriggerCount;
                        case Criteria.QuestObjectiveProgress:
                            return Math.Abs(Quests.GetObjectiveProgress(questTarget, questObjectiveTarget).Completion - questObjectiveProgress) < 0.001f;
                    }
                }

                // In the default mode, counts and numbers use >=, so thresholds are inclusive
                // minimums.
                switch (criteria)
                {
                    case Criteria.DialogueNodeSave:
                        return SaveFile.CurrentSave.NodeHistory.GetNodeVisitCount(dialogueNodeTitle) >= dialogueNodeRunCount;
                    case Criteria.DialogueNodeSession:
                        return SaveFile.CurrentSave.NodeHistoryThisSession.GetNodeVisitCount(dialogueNodeTitle) >= dialogueNodeRunCount;
                    case Criteria.InventoryHasItemQuantity:
                        return Inventory.GetItemCount(inventoryItemIdentifier) >= inventoryItemQuantity;
                    case Criteria.DialogueVariableBool:
                        // The variable must both exist and be true; an absent variable reads as
                        // false.
                        return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out bool checkedBool) && checkedBool;
                    case Criteria.DialogueVariableInt:
                        return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out int intValue) && intValue >= dialogueVariableIntValue;
                    case Criteria.DialogueVariableFloat:
                        return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out float floatValue) && floatValue >= dialogueVariableFloatValue;
                    case Criteria.DialogueVariableString:
                        return HUDDialogue.Instance.TryGetVariable(dialogueVariableName, out string stringValue) && string.Equals(dialogueVariableStringValue, stringValue, StringComparison.OrdinalIgnoreCase);
                    case Criteria.InteractableTriggerCountSum:
                        // Example: counts 2, 5 and a null, with a threshold of 3, give a sum of 7;
                        // 7 >= 3 is true.
                        return interactableTargets.Sum(interactable => interactable != null ? interactable.TriggerCount : 0) >= interactableTriggerCount;
                    case Criteria.InteractableTriggerCountMin:
                        // With the same counts, the minimum is 2 and 2 >= 3 is false. This asks
                        // whether every non-null target reached the threshold.
                        return interactableTargets.Min(interactable => interactable != null ? interactable.TriggerCount : int.MaxValue) >= interactableTriggerCount;
                    case Criteria.InteractableTriggerCountMax:
                        // With the same counts, the maximum is 5 and 5 >= 3 is true. This asks
                        // whether at least one target reached the threshold.
                        return interactableTargets.Max(interactable => interactable != null ? interactable.TriggerCount : int.MinValue) >= interactableTriggerCount;
                    case Criteria.QuestStage:
                        // The stage match is always exact; stages are not ordered here.
                        return Quests.GetQuestStage(questTarget) == questExpectedStage;
                    case Criteria.QuestObjectiveCompletion:
                        return Quests.IsObjectiveCompleted(questTarget, questObjectiveTarget);
                    case Criteria.QuestObjectiveProgress:
                        return Quests.GetObjectiveProgress(questTarget, questObjectiveTarget).Completion >= questObjectiveProgress;
                    default:
                        // Reached for an integer value that matches no Criteria member.
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Builds a readable sentence that mirrors GetTrueState branch by branch, so the
            /// wording matches the test actually run, including the effect of invertOutput.
            /// </summary>
            public string GetDescription()
            {
                // As in GetTrueState, criteria without an exact-match sentence fall through to the
                // standard wording below.
                if (checkEquality)
                {
                    switch (criteria)
                    {
                        case Criteria.DialogueNodeSave:
                            return $"Dialogue node \"{dialogueNodeTitle}\" has {(invertOutput ? "not " : "")}been visit exactly {dialogueNodeRunCount} time(s) on this save file.";
                        case Criteria.DialogueNodeSession:
                            return $"Dialogue node \"{dialogueNodeTitle}\" has {(invertOutput ? "not " : "")}been visit exactly {dialogueNodeRunCount} time(s) this session.";
                        case Criteria.InventoryHasItemQuantity:
                            return $"The player {(invertOutput ? "does not have" : "has")} exactly {inventoryItemQuantity} of \"{inventoryItemIdentifier}\" in their inventory";
                        case Criteria.DialogueVariableInt:
                            return $"The dialogue variable \"{dialogueVariableName}\" is {(invertOutput ? "not " : "")}exactly {dialogueVariableIntValue}";
                        case Criteria.DialogueVariableFloat:
                            return $"The dialogue variable \"{dialogueVariableName}\" is {(invertOutput ? "not " : "")}exactly {dialogueVariableFloatValue}";
                        case Criteria.InteractableTriggerCountSum:
                            // More than one target switches to plural wording; zero or one target
                            // uses the singular form.
                            return interactableTargets.Length > 1
                                ? $"The interactables {GetInteractableNames()} have {(invertOutput ? "not " : "")}collectively been interacted with exactly {interactableTriggerCount} times"
                                : $"The interactable {GetInteractableNames()} has {(invertOutput ? "not " : "")}been interacted with exactly {interactableTriggerCount} times";
                        case Criteria.InteractableTriggerCountMin:
                            return interactableTargets.Length > 1
                                ? $"Of interactables {GetInteractableNames()} all have individually {(invertOutput ? "not " : "")}been interacted with exactly {interactableTriggerCount} times"
                                : $"The interactable {GetInteractableNames()} has {(invertOutput ? "not " : "")}been interacted with exactly {interactableTriggerCount} times";
                        case Criteria.InteractableTriggerCountMax:
                            return interactableTargets.Length > 1
                                ? $"Of interactables {GetInteractableNames()} the most interacted one has {(invertOutput ? "not " : "")}been interacted with exactly {interactableTriggerCount} times"
                                : $"The interactable {GetInteractableNames()} has {(invertOutput ? "not " : "")}been interacted with exactly {interactableTriggerCount} times";
                        case Criteria.QuestObjectiveProgress:
                            return $"Quest with key \"{questTarget}\" {(invertOutput ? "does not have" : "has")} objective \"{questObjectiveTarget}\" with exactly {questObjectiveProgress} completion progress.";
                    }
                }
                
                switch (criteria)
                {
                    case Criteria.DialogueNodeSave:
                        // The inverted wording says "less than" because the negation of >= is <.
                        return $"Dialogue node \"{dialogueNodeTitle}\" has been visit {(invertOutput ? "less than" : "at least")} {dialogueNodeRunCount} time(s) on this save file.";
                    case Criteria.DialogueNodeSession:
                        return $"Dialogue node \"{dialogueNodeTitle}\" has been visit {(invertOutput ? "less than" : "at least")} {dialogueNodeRunCount} time(s) this session.";
                    case Criteria.InventoryHasItemQuantity:
                        return $"The player has {(invertOutput ? "less than" : "at least")} {inventoryItemQuantity} of \"{inventoryItemIdentifier}\" in their inventory";
                    case Criteria.DialogueVariableBool:
                        // The inverted text says false, but the inverted test also passes when the
                        // variable does not exist.
                        return "The dialogue variable \"" + dialogueVariableName + "\" is " + (invertOutput ? "false" : "true");
                    case Criteria.DialogueVariableInt:
                        return $"The dialogue variable \"{dialogueVariableName}\" is {(invertOutput ? "less than" : "at least")} {dialogueVariableIntValue}";
                    case Criteria.DialogueVariableFloat:
                        return $"The dialogue variable \"{dialogueVariableName}\" is {(invertOutput ? "less than" : "at least")} {dialogueVariableFloatValue}";
                    case Criteria.DialogueVariableString:
                        return "The dialogue variable \"" + dialogueVariableName + "\" is " + (invertOutput ? "not " : "") + "equal to \"" + dialogueVariableStringValue + "\"";
                    case Criteria.InteractableTriggerCountSum:
                        return interactableTargets.Length > 1
                            ? $"The interactables {GetInteractableNames()} have collectively been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times"
                            : $"The interactable {GetInteractableNames()} has been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times";
                    case Criteria.InteractableTriggerCountMin:
                        return interactableTargets.Length > 1
                            ? $"Of interactables {GetInteractableNames()} all have individually been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times"
                            : $"The interactable {GetInteractableNames()} has been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times";
                    case Criteria.InteractableTriggerCountMax:
                        return interactableTargets.Length > 1
                            ? $"Of interactables {GetInteractableNames()} the most interacted one has been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times"
                            : $"The interactable {GetInteractableNames()} has been interacted with {(invertOutput ? "less than" : "at least")} {interactableTriggerCount} times";
                    case Criteria.QuestStage:
                        return $"Quest with key \"{questTarget}\" is{(invertOutput ? " not " : " ")}in stage \"{questExpectedStage}\"";
                    case Criteria.QuestObjectiveCompletion:
                        return "Quest with key \"" + questTarget + "\" has objective \"" + questObjectiveTarget + "\" " + (invertOutput ? "incomplete" : "completed") + ".";
                    case Criteria.QuestObjectiveProgress:
                        return $"Quest with key \"{questTarget}\" has objective \"{questObjectiveTarget}\" with {(invertOutput ? "less than" : "at least")} {questObjectiveProgress} completion progress.";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            /// <summary>
            /// Reports which save areas this condition depends on, so the evaluator can ignore save
            /// mutations that cannot change its result.
            /// </summary>
            public SaveMutationTarget GetMutationTarget()
            {
                // Interactable criteria map to None because their counts are watched through each
                // interactable's Triggered event rather than through save mutations.
                // Dialogue-variable criteria set two flags, so a mutation reported under either
                // one re-evaluates them.
                return criteria switch
                {
                    Criteria.DialogueNodeSave => SaveMutationTarget.DialogueNodeVisits,
                    Criteria.DialogueNodeSession => SaveMutationTarget.DialogueNodeVisits,
                    Criteria.DialogueVariableBool => SaveMutationTarget.GenericData | SaveMutationTarget.GenericDialogueData,
                    Criteria.DialogueVariableInt => SaveMutationTarget.GenericData | SaveMutationTarget.GenericDialogueData,
                    Criteria.DialogueVariableFloat => SaveMutationTarget.GenericData | SaveMutationTarget.GenericDialogueData,
                    Criteria.DialogueVariableString => SaveMutationTarget.GenericData | SaveMutationTarget.GenericDialogueData,
                    Criteria.InventoryHasItemQuantity => SaveMutationTarget.Inventory,
                    Criteria.InteractableTriggerCountSum => SaveMutationTarget.None,
                    Criteria.InteractableTriggerCountMin => SaveMutationTarget.None,
                    Criteria.InteractableTriggerCountMax => SaveMutationTarget.None,
                    Criteria.QuestStage => SaveMutationTarget.QuestData,
                    Criteria.QuestObjectiveCompletion => SaveMutationTarget.QuestData,
                    Criteria.QuestObjectiveProgress => SaveMutationTarget.QuestData,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            // === Helper Methods === //

            private string GetInteractableNames()
            {
                // The builder is one static instance shared by every Condition, so it is cleared
                // before each use. ToString copies the text out before any later call reuses the
                // builder.
                InteractableNamesBuilder.Clear();
                for (int i = 0; i < interactableTargets.Length; i++)
                {
                    // A null target is written as [UNDEFINED] so the description still shows the
                    // gap.
                    InteractableNamesBuilder.AppendFormat("\"{0}\"", interactableTargets[i] != null ? interactableTargets[i].name : "[UNDEFINED]");
                    
                    // Every item except the last two is followed by ", ", and the second-to-last
                    // by ", and ". Three targets give "a", "b", and "c"; two give "a", and "b";
                    // one gives just "a".
                    if (i < interactableTargets.Length - 2)
                    {
                        InteractableNamesBuilder.Append(", ");
                    }
                    else if (i < interactableTargets.Length - 1)
                    {
                        InteractableNamesBuilder.Append(", and ");
                    }
                }

                return InteractableNamesBuilder.ToString();
            }

            // === Editor Niceties === //
            
            public void ValidateVariableNames()
            {
                // Prepends "$" when it is missing, so a null or empty name becomes just "$". Names
                // that already start with "$" are left unchanged.
                if (string.IsNullOrEmpty(dialogueVariableName) || !dialogueVariableName.StartsWith("$"))
                {
                    dialogueVariableName = "$" + dialogueVariableName;
                }
            }
            
            /// <summary>
            /// Static, so one builder is shared across all Condition instances on every evaluator.
            /// </summary>
            private static readonly StringBuilder InteractableNamesBuilder = new StringBuilder();
        }
        
        #endregion Public Classes
        
        #region Events
        
        /// <summary>
        /// Starts with an empty delegate, so the invocation list is never null and
        /// InvokeStateChanged can call GetInvocationList without a null check.
        /// </summary>
        public event Action<bool> StateChanged = delegate {  };
        
        #endregion Events

        #region Unity Methods
        
        private void Start()
        {
            // The mask is computed only here, so conditions edited after Start do not change which
            // save mutations trigger re-evaluation.
            outputMutationMask = GetMutationMask();
            // Forced so listeners hear the initial state even when it equals State's default of
            // false.
            EvaluatePendingState(true);
            // Events raised before this point are not observed; the forced evaluation above covers
            // the state up to now.
            Subscribe();
        }

        private void OnDestroy()
        {
            // Detaches from the static AnySaveMutated event so it no longer references or calls
            // this component. Removing handlers that were never added is a no-op if the object is
            // destroyed before Start.
            Unsubscribe();
        }

        #endregion Unity Methods

        #region Properties

        /// <summary>
        /// Exposes the serialized array itself, not a copy.
        /// </summary>
        public EvaluationGroup[] EvaluationGroups => evaluationGroups;
        
        /// <summary>
        /// Holds the last evaluated verdict and stays false until Start runs the first evaluation.
        /// </summary>
        public bool State { get; private set; }

        #endregion Properties
        
        #region Serialized Fields

        [SerializeField] 
        private EvaluationGroup[] evaluationGroups = Array.Empty<EvaluationGroup>();

        #endregion Serialized Fields

        #region Construct Methods

        /// <summary>
        /// Recomputes the verdict and raises StateChanged only when it differs from State, unless
        /// forced.
        /// </summary>
        private void EvaluatePendingState(bool forced)
        {
            bool newState = GetPendingState();
            
            if (!forced && newState == State)
            {
                return;
            }
            
            State = newState;
            InvokeStateChanged(newState);
        }

        private bool GetPendingState()
        {
            // Any stops at the first pending group, so later groups are not evaluated; with no
            // groups the result is false.
            return evaluationGroups.Any(evaluationGroup => evaluationGroup.IsGroupPending());
        }

        private SaveMutationTarget GetMutationMask()
        {
            SaveMutationTarget mask = SaveMutationTarget.None;
            foreach (EvaluationGroup evaluationGroup in evaluationGroups)
            {
                // ORs every condition's flags into the running mask. Example: one inventory
                // condition and one quest-stage condition give Inventory | QuestData.
                mask = evaluationGroup.AllConditions
                    .Aggregate(mask,
                        (current, condition) => current | condition.GetMutationTarget());
            }

            return mask;
        }

        private void Subscribe()
        {
            // Fires for every save mutation; the handler filters by outputMutationMask.
            SaveFileUpdated.AnySaveMutated += SaveFileUpdatedOnAnySaveMutated;
            foreach (EvaluationGroup evaluationGroup in evaluationGroups)
            {
                foreach (Condition condition in evaluationGroup.AllConditions)
                {
                    foreach (Interactable interactable in condition.Interactables)
                    {
                        // Null references are skipped here, so Subscribe and Unsubscribe never
                        // touch a missing interactable.
                        if (interactable != null)
                        {
                            // The HashSet removes duplicates, so an interactable referenced by
                            // several conditions is subscribed once and each trigger causes one
                            // re-evaluation.
                            subscribedInteractables.Add(interactable);
                        }
                    }
                }
            }
            // Handlers are attached only after collection, so each interactable in the set gets
            // exactly one.
            foreach (Interactable interactable in subscribedInteractables)
            {
                interactable.Triggered += InteractableOnTriggered;
            }
        }

        private void Unsubscribe()
        {
            SaveFileUpdated.AnySaveMutated -= SaveFileUpdatedOnAnySaveMutated;
            // Uses the same set that Subscribe filled, so exactly those handlers are removed.
            foreach (Interactable interactable in subscribedInteractables)
            {
                interactable.Triggered -= InteractableOnTriggered;
            }
        }

        #endregion Construct Methods

        #region Helper Methods

        private void InvokeStateChanged(bool value)
        {
            // Each handler is invoked separately, so an exception in one is logged and the others
            // still run. The empty default delegate is part of this list.
            foreach (Delegate del in StateChanged.GetInvocationList())
            {
                try
                {
                    // DynamicInvoke passes the bool through reflection because the invocation list
                    // yields plain Delegate objects. A handler's exception therefore arrives
                    // wrapped in TargetInvocationException.
                    del.DynamicInvoke(value);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        #endregion Helper Methods
        
        #region Event Handlers

        /// <summary>
        /// Set in Start from GetMutationMask and read by the save mutation handler.
        /// </summary>
        private SaveMutationTarget outputMutationMask;
        /// <summary>
        /// Holds the interactables whose Triggered event this evaluator listens to; filled in
        /// Subscribe and read again in Unsubscribe.
        /// </summary>
        private readonly HashSet<Interactable> subscribedInteractables = new HashSet<Interactable>();

        private void InteractableOnTriggered()
        {
            // Not forced, so a trigger that leaves the verdict unchanged raises no event.
            EvaluatePendingState(false);
        }

        private void SaveFileUpdatedOnAnySaveMutated(SaveMutationTarget mutationTarget)
        {
            // Re-evaluates only when the mutated areas overlap the mask. Example: a mask of
            // Inventory | QuestData and a GenericData mutation give None, so nothing runs.
            if (!((mutationTarget & outputMutationMask) == SaveMutationTarget.None))
            {
                EvaluatePendingState(false);
            }
        }

        #endregion Event Handlers
    }
}
