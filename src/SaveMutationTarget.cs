/*
 * Bit flags for parts of save data. Each named part is one bit, and All sets every bit.
 */
using System;

namespace ObraNex.ENA4
{
    [Flags]
    public enum SaveMutationTarget
    {
        None = 0,
        GameState = 1,
        Inventory = 2,
        QuestData = 4,
        GenericData = 8,
        GenericDialogueData = 16,
        GenericInputGuideData = 32,
        DialogueNodeVisits = 64,

        All = ~0
    }
}
