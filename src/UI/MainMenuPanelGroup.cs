using JetBrains.Annotations;
using LMirman.Utilities.UI;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// The main menu's keyed panels. A transition only names its target: the borders animator
	/// closes, turns and then calls SetPanelImmediately with the target, which ends it.
	/// </summary>
	public class MainMenuPanelGroup : UIGroup<MainMenuPanel>
	{
		/// <summary>
		/// The key of the panel being transitioned to, or null while no transition runs.
		/// </summary>
		[CanBeNull]
		public string TransitionTarget { get; private set; }

		/// <summary>
		/// The panel with that key, ignoring case; null for a null or unknown key.
		/// </summary>
		[CanBeNull]
		public MainMenuPanel GetPanel([CanBeNull] string key)
		{
			int index = key == null ? -1 : GetIndexAtKey(key);
			return index >= 0 ? items[index] : null;
		}

		/// <summary>
		/// A later call replaces the target of a transition still running.
		/// </summary>
		public void TransitionToPanel(string key)
		{
			TransitionTarget = key;
		}

		/// <summary>
		/// Shows the panel at once and ends any transition, even when no panel has that key.
		/// </summary>
		public void SetPanelImmediately(string key)
		{
			TransitionTarget = null;
			SetActiveItem(key);
		}

		/// <summary>
		/// Leaves the current panel for its parent; ignored while a transition runs.
		/// </summary>
		public void Return()
		{
			if (TransitionTarget == null && CurrentItem != null)
			{
				CurrentItem.OnReturn(this);
			}
		}
	}
}
