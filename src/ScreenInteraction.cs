using JetBrains.Annotations;

namespace ObraNex.ENA4
{
    /// <summary>
    /// An abstract base class that defines an action that occurs when the player finishes reading
    /// the screen.
    /// </summary>
    [PublicAPI]
    public abstract class ScreenInteraction
    {
        /// <summary>
        /// True when the interaction should display HUD elements.
        /// </summary>
        public readonly bool showInterface;

        /// <summary>
        /// The minimum amount of time that must elapse before the player can progress to
        /// the next screen or execute this interaction.
        /// </summary>
        public readonly float executeAfter;
        
        /// <summary>
        /// When "true" it is assumed this screen interaction has an artificial delay or
        /// is significant to the player that it should not be manually executable.
        /// </summary>
        public readonly bool canExecuteManually;

        /// <summary>
        /// Called when this interaction reaches the front of the queue.
        /// </summary>
        public abstract void OnPending();

        /// <summary>
        /// Executes this interaction.
        /// </summary>
        public abstract void Execute();

        protected ScreenInteraction(float executeAfter, bool showInterface)
        {
            this.showInterface = showInterface;
            this.executeAfter = executeAfter;
            // Non-short-circuit OR; both sides are always evaluated. An interaction with no HUD is
            // manual only when its delay exceeds 60 s.
            canExecuteManually = executeAfter > 60f | showInterface;
        }
    }
}
