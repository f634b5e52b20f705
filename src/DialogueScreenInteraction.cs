/*
 * A screen interaction that does nothing while pending and, when executed, starts the HUD dialogue
 * at its stored node with its stored active flag.
 */
using JetBrains.Annotations;

#nullable enable

namespace ObraNex.ENA4
{
    [PublicAPI]
    public class DialogueScreenInteraction : ScreenInteraction
    {
        private readonly string startNode;
        private readonly bool isActive;

        /// <summary>
        /// Passes true for showInterface, so the base class always marks this interaction as
        /// manually executable, whatever executeAfter is.
        /// </summary>
        public DialogueScreenInteraction(float executeAfter, string startNode, bool isActive) 
            : base (executeAfter, true)
        {
            this.startNode = startNode;
            this.isActive = isActive;
        }
        
        public override void OnPending()
        {
            
        }
        
        public override void Execute()
        {
            UI.HUD.Dialogue.HUDDialogue.StartDialogue(startNode, isActive);
        }
    }
}
