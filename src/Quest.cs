using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using LMirman.Utilities.LookupTable;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Video;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Serializable so it can be embedded inside QuestAsset; display text and objective order come
	/// from data, while progress is read from the current save through Quests.
	/// </summary>
	[Serializable]
	public class Quest : IInventoryPreview, ILookupCollectionEntry
	{
		/// <summary>
		/// Lookup key for the quest table. Save progress and console commands find the quest by
		/// this key, ignoring case.
		/// </summary>
		[SerializeField, LookupTableKey(typeof(Quest), "Collections/Quests")] private string key;
		
		[Header("Display")]
		[SerializeField] private Sprite icon;
		[SerializeField] private bool useIconAnimation;
		[SerializeField, ShowIf(nameof(useIconAnimation)), AllowNesting] private SpriteAnimator.Animation iconAnimation;
		[SerializeField] private bool automaticIconHeight;
		/// <summary>
		/// Ignored by the inspector while automaticIconHeight is on. The stored value is still
		/// returned by IconHeight, so callers must check AutomaticIconHeight first.
		/// </summary>
		[SerializeField, DisableIf(nameof(automaticIconHeight)), AllowNesting] private float iconHeight = 200f;
		[SerializeField] private InterfaceExposureAnimator.ValueTarget iconValueTarget;
		/// <summary>
		/// Only shown for the half-tone target. With any other target the material is whatever was
		/// last assigned, possibly null.
		/// </summary>
		[SerializeField, ShowIf(nameof(UseHalfToneTarget)), AllowNesting] private Material iconReferenceMaterial;
		[SerializeField] private Color titleColor = Color.black;
		[SerializeField] private string title;
		[SerializeField, TextArea] private string subtitle;
		
		[SerializeField, TextArea(3, 10), Tooltip("The description for this quest as a whole. Used when the quest does not currently have an objective description (usually quest completed, failed, or no objective override)")]
		private string description;

		/// <summary>
		/// Order matters: the current objective is the first one in this list that is not yet
		/// complete, so reordering changes which objective the player sees.
		/// </summary>
		[SerializeField] private List<Objective> objectives = new List<Objective>();

		public string Key => key;
		public Color TitleColor => titleColor;
		public string Title => title;
		public string Subtitle => subtitle;
		/// <summary>
		/// Falls back to the quest-wide description when there is no current objective, e.g. when
		/// the quest is finalized, has no save progress, or every objective is done.
		/// </summary>
		public string Description => TryGetCurrentObjective(out Objective objective) && objective.OverrideDescription ? objective.Description : description;
		public string PreviewTitle => "<style=\"PHeader\">" + Title + "</style>";
		/// <summary>
		/// Appends "[COMPLETE]" instead of an objective line whenever no current objective is
		/// found, which includes quests that have no save progress at all.
		/// </summary>
		public string PreviewDescription => Description + "\n\n" + GetCurrentObjectiveDescription();
		public InventoryPreviewModel PreviewModel => null;
		public VideoClip PreviewCinematic => null;
		public Sprite PreviewSprite => icon;
		public bool UseIconAnimation => useIconAnimation;
		public SpriteAnimator.Animation IconAnimation => iconAnimation;
		public float IconHeight => iconHeight;
		
		public InterfaceExposureAnimator.ValueTarget IconValueTarget => iconValueTarget;
		
		public Material IconReferenceMaterial => iconReferenceMaterial;
		
		public bool AutomaticIconHeight => automaticIconHeight;

		/// <summary>
		/// Gets all objectives for this quest.
		/// </summary>
		public List<Objective> Objectives => objectives;
		
		private bool UseHalfToneTarget
			=> iconValueTarget == InterfaceExposureAnimator.ValueTarget.HalfToneImage;
		
		private bool TryGetCurrentObjective(out Objective objective)
		{
			// Goes back to the save file on every call, so the result can change between reads as
			// progress is written.
			objective = Quests.GetCurrentObjective(key);
			return objective != null;
		}
		
		private string GetCurrentObjectiveTitle()
		{
			var objective = Quests.GetCurrentObjective(key);
			// null means that there is not current objective/quest is done
			return objective == null ? "[COMPLETE]" : "<style=\"QEntryObj\">" + objective.Title + "</style>";
		}
		
		private string GetCurrentObjectiveDescription()
		{
			var objective = Quests.GetCurrentObjective(key);
			// null means that there is not current objective/quest is done
			return objective == null ? "[COMPLETE]" : "Objective: " + objective.Description;
		}

		/// <summary>
		/// Returns the quest objective with the desired sub-key. Will return NULL when no objective with that sub-key can
		/// be found.
		/// </summary>
		public Objective GetObjective(string objectiveKey)
			=> objectives.FirstOrDefault(objective => string.Equals(objective.Key, objectiveKey, StringComparison.OrdinalIgnoreCase));

		[Serializable]
		public class Objective
		{
			[Header("Metadata")]
			[SerializeField, Tooltip("The unique key used to reference this particular objective for a quest. Must be unique from other objective keys within this quest.")]
			private string key;
			
			[SerializeField, Tooltip("The title of this objective which is shown to the user at runtime.")]
			private string title;

			[SerializeField, Tooltip("When true will modify the description of the quest while this is the current objective.")]
			private bool overrideDescription;
			
			[SerializeField, ShowIf(nameof(overrideDescription)), AllowNesting, TextArea(3, 10), Tooltip("The description for this quest while this is the current objective (when \"overrideDescription\" is true).")]
			private string description;
			
			[Header("Completion State")]
			
			[SerializeField, Tooltip("Usually quests are considered incomplete until their 'progress' value on their save file is greater than or equal to 1. When this is true: allows you to customize the threshold for considering this objective complete.")]
			private bool useSpecialGoal;
		
			/// <summary>
			/// With a goal of 0, any existing objective progress entry counts as complete. Whether
			/// a missing entry counts depends on Quests, which treats missing progress as
			/// incomplete.
			/// </summary>
			[SerializeField, ShowIf(nameof(useSpecialGoal)), AllowNesting, Min(0f), Tooltip("When 'useSpecialGoal' is true: consider the objective completed when the objective has made >= this value. A value of zero considers the objective as immediately complete.")]
			private float progressGoal;

			/// <summary>
			/// Gets the unique key used to reference this particular objective for a quest.
			/// </summary>
			public string Key => key;
			
			/// <summary>
			/// Gets the title of this objective which is shown to the user at runtime.
			/// </summary>
			public string Title => title;

			/// <summary>
			/// Gets whether this objective overrides the description of the quest.
			/// </summary>
			public bool OverrideDescription => overrideDescription;
			/// <summary>
			/// Gets the description for this quest while this is the current objective (when "OverrideDescription" is true).
			/// </summary>

			public string Description => description;

			/// <summary>
			/// Get how much progress must be applied to this objective in order to consider it complete. Normally 1, but
			/// can choose to customize this.
			/// </summary>
			public float ProgressGoal => useSpecialGoal ? progressGoal : 1f;
		}
	}
}
