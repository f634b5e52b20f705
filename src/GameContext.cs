using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Holds the restrictions that parts of the game put on the player, each keyed by its owner.
	/// An owner holds one set of contexts at a time: setting again replaces it, and setting None or
	/// removing the owner releases it. The abilities below are blocked while any owner holds a
	/// context that blocks them.
	/// </summary>
	public static class GameContext
	{
		[Flags]
		public enum RestrictContext
		{
			None = 0,
			/// <summary>
			/// A scripted moment that takes every ability away.
			/// </summary>
			Generic = 1 << 0,
			/// <summary>
			/// The player keeps moving, looking and using equipment, but can't interact, open overlays
			/// or dial.
			/// </summary>
			KeepControls = 1 << 1,
			/// <summary>
			/// A screen interaction (such as a call) is about to show: movement stays, but interaction,
			/// overlays and dialing wait for it.
			/// </summary>
			ScreenInteractionPending = 1 << 2,
			Cutscene = 1 << 3,
			ActiveDialogue = 1 << 4,
			/// <summary>
			/// Any dialogue, passive ones included: the player keeps control but can't interact or
			/// dial while it runs.
			/// </summary>
			AnyDialogue = 1 << 5,
			DevConsole = 1 << 6,
			/// <summary>
			/// Overlays are left to the minigame's own overlay block.
			/// </summary>
			Minigame = 1 << 7,
			/// <summary>
			/// An overlay that locks input is open; other overlays may still be opened and closed.
			/// </summary>
			Overlay = 1 << 8
		}

		private const RestrictContext BlocksControl = RestrictContext.Generic | RestrictContext.Cutscene |
		                                              RestrictContext.ActiveDialogue | RestrictContext.DevConsole |
		                                              RestrictContext.Minigame | RestrictContext.Overlay;

		private const RestrictContext BlocksInteraction = BlocksControl | RestrictContext.KeepControls |
		                                                  RestrictContext.ScreenInteractionPending |
		                                                  RestrictContext.AnyDialogue;

		private const RestrictContext BlocksOverlay = RestrictContext.Generic | RestrictContext.KeepControls |
		                                              RestrictContext.ScreenInteractionPending | RestrictContext.Cutscene |
		                                              RestrictContext.ActiveDialogue | RestrictContext.DevConsole;

		private const RestrictContext BlocksEquipment = RestrictContext.Generic | RestrictContext.Cutscene |
		                                                RestrictContext.ActiveDialogue | RestrictContext.Minigame;

		private const RestrictContext BlocksDialing = BlocksInteraction;

		private static readonly Dictionary<object, RestrictContext> Restrictions = new Dictionary<object, RestrictContext>();
		private static readonly List<object> DeadOwners = new List<object>();

		/// <summary>
		/// Every context held by any owner. Owners that Unity has destroyed without releasing their
		/// restriction are dropped here, so a destroyed scene object never keeps the player locked.
		/// </summary>
		public static RestrictContext Current
		{
			get
			{
				RestrictContext value = RestrictContext.None;
				foreach (KeyValuePair<object, RestrictContext> pair in Restrictions)
				{
					if (pair.Key is Object unityObject && unityObject == null)
					{
						DeadOwners.Add(pair.Key);
						continue;
					}

					value |= pair.Value;
				}

				foreach (object owner in DeadOwners)
				{
					Restrictions.Remove(owner);
				}
				DeadOwners.Clear();
				return value;
			}
		}

		public static bool CanControlPlayer => (Current & BlocksControl) == 0;
		public static bool CanPlayerInteract => (Current & BlocksInteraction) == 0;
		public static bool CanOpenOverlay => (Current & BlocksOverlay) == 0;
		public static bool CanUseEquipment => (Current & BlocksEquipment) == 0;
		public static bool CanDialNumbers => (Current & BlocksDialing) == 0;
		public static bool InCutscene => (Current & RestrictContext.Cutscene) != 0;
		public static bool InActiveDialogue => (Current & RestrictContext.ActiveDialogue) != 0;

		/// <summary>
		/// Replaces the contexts held by this owner. None releases the owner.
		/// </summary>
		public static void SetRestriction(object owner, RestrictContext context)
		{
			if (owner == null)
			{
				Debug.LogError("A restriction needs an owner to be released by.");
				return;
			}

			if (context == RestrictContext.None)
			{
				Restrictions.Remove(owner);
				return;
			}

			Restrictions[owner] = context;
		}

		/// <summary>
		/// Releases what this owner holds. Owners holding nothing are ignored.
		/// </summary>
		public static void RemoveRestriction(object owner)
		{
			if (owner != null)
			{
				Restrictions.Remove(owner);
			}
		}
	}
}
