/*
 * Describes one scene change and carries it out: the destination by name or build index, an
 * entrance flag, the save behavior and the transition style. GoToDestination either commits at
 * once or instantiates a transition prefab and initializes its SceneTransition component with this
 * changer. All changers share the static ActiveTransitions list, filled by AddTransition and
 * emptied by RemoveTransition. While that list holds a live entry, GoToDestination starts nothing.
 * CommitToScene stores the entrance flag in a static property, raises the static SceneChangeEvent
 * with OnCommit, loads the scene, and then updates and writes the save as the flags request.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
	[Serializable]
	public class SceneChanger
	{
		public enum TransitionType
		{
			Immediate,
			FadeToColor,
			Animation,
		}
		
		public class SceneChangeEventArgs
		{
			public SceneChangeContext context;
			public SceneChanger sceneChanger;

			public SceneChangeEventArgs(SceneChangeContext context, SceneChanger sceneChanger)
			{
				this.context = context;
				this.sceneChanger = sceneChanger;
			}
		}
		
		public enum SceneChangeContext
		{
			TransitionIn,
			TransitionInHold,
			OnCommit,
			TransitionOut,
			TransitionOutHoldEnd,
			TransitionComplete,
		}
		
		[Flags]
		public enum NotifyType
		{
			None = 0,
			Notify = 1,
			Save = 2,
			NotifyAndSave = Notify | Save,
		}
		
		/// <summary>
		/// Starts with an empty handler, so Invoke never meets a null delegate even when nothing
		/// has subscribed.
		/// </summary>
		public static event Action<SceneChangeEventArgs> SceneChangeEvent = _ => { };

		public static List<SceneTransition> ActiveTransitions { get; private set; } = new List<SceneTransition>();

		[SerializeField, Tooltip("When the scene changes the entrance flag can be used to enter the destination from a specific location.")] 
		private string entranceFlag = string.Empty;
		/// <summary>
		/// Static, so code running after the load can read which entrance was used; it is
		/// overwritten on every commit, even with an empty flag.
		/// </summary>
		public static string ActiveEntranceFlag { get; private set; }
		
		[Header("Destination")]
		[SerializeField] private bool useDestinationIndex = false;
		[FormerlySerializedAs("destination"), SerializeField, Scene, HideIf(nameof(useDestinationIndex)), AllowNesting]
		private string destinationName;
		[SerializeField, ShowIf(nameof(useDestinationIndex)), AllowNesting] private int destinationIndex;

		[Header("Mechanics")]
		[Tooltip("Write the save file when changing the scene."), SerializeField]
		private NotifyType notifySaveOnChange = NotifyType.NotifyAndSave;

		[Header("Transition Properties")]
		[SerializeField] private TransitionType transition;
		/// <summary>
		/// The inspector keeps these between 0.001 and 30 seconds, but the fade constructor assigns
		/// them without clamping.
		/// </summary>
		[SerializeField, FormerlySerializedAs("fadeEnterDuration"), ShowIf(nameof(DoesNotUseImmediateTransition)), AllowNesting, Range(0.001f, 30f)] private float transitionEnterDuration = 1f;
		[SerializeField, FormerlySerializedAs("fadeExitDuration"), ShowIf(nameof(DoesNotUseImmediateTransition)), AllowNesting, Range(0.001f, 30f)] private float transitionExitDuration = 1f;
		[SerializeField, Range(0, 15), ShowIf(nameof(UseFadeTransition)), AllowNesting, Tooltip("How long to hold the fade color after `transitionEnterDuration` until actually loading the new scene.")] 
		private float fadeEnterHoldDuration;
		[SerializeField, Range(0, 15), ShowIf(nameof(UseFadeTransition)), AllowNesting, Tooltip("How long to hold the fade color before `transitionExitDuration` when the new scene has finished loading.")] 
		private float fadeExitHoldDuration;

		[Header("Fade Properties")]
		[SerializeField, ShowIf(nameof(UseFadeTransition)), AllowNesting] private Color fadeColor = Color.black;
		[SerializeField, ShowIf(nameof(UseFadeTransition)), AllowNesting] private bool fadeUsesRealtime = true;

		[Header("Animation Properties")]
		[SerializeField, ShowIf(nameof(UseAnimatedTransition)), AllowNesting] private GameObject animationPrefab;

		private bool UseFadeTransition => transition == TransitionType.FadeToColor;
		private bool UseAnimatedTransition => transition == TransitionType.Animation;
		private bool DoesNotUseImmediateTransition => transition != TransitionType.Immediate;

		public float TransitionEnterDuration => transitionEnterDuration;
		public float TransitionExitDuration => transitionExitDuration;
		public Color FadeColor => fadeColor;
		public bool FadeUsesRealtime => fadeUsesRealtime;
		public float FadeEnterHoldDuration => fadeEnterHoldDuration;
		public float FadeExitHoldDuration => fadeExitHoldDuration;

		/// <summary>
		/// Leaves every field at its initializer, so transition is Immediate, the first enum value,
		/// and notifySaveOnChange is NotifyAndSave.
		/// </summary>
		public SceneChanger()
		{
			
		}
		
		/// <summary>
		/// Builds an immediate change by scene name; the entrance flag stays empty, and by default
		/// the save is neither updated nor written.
		/// </summary>
		public SceneChanger(string destinationName, NotifyType notifySaveOnChange = NotifyType.None)
		{
			transition = TransitionType.Immediate;
			useDestinationIndex = false;
			this.destinationName = destinationName;
			this.notifySaveOnChange = notifySaveOnChange;
		}
		
		/// <summary>
		/// Builds a fade change; both hold durations stay zero and fadeUsesRealtime keeps its
		/// default of true.
		/// </summary>
		public SceneChanger(string destinationName, Color fadeColor, float transitionEnterDuration, float transitionExitDuration, NotifyType notifySaveOnChange = NotifyType.None)
		{
			transition = TransitionType.FadeToColor;
			useDestinationIndex = false;
			this.destinationName = destinationName;
			this.fadeColor = fadeColor;
			this.transitionEnterDuration = transitionEnterDuration;
			this.transitionExitDuration = transitionExitDuration;
			this.notifySaveOnChange = notifySaveOnChange;
		}

		/// <param name="indexValue">Build Index</param>
		/// <param name="entranceFlagValue">Point where the player should spawn when the scene is switched</param>
		public void SetDestination(int indexValue, string entranceFlagValue)
		{
			useDestinationIndex = true;
			// The name is cleared so only the index identifies the destination.
			destinationName = string.Empty;
			destinationIndex = indexValue;
			entranceFlag = entranceFlagValue;
		}

		/// <param name="nameValue">Scene Name with Path</param>
		/// <param name="entranceFlagValue">Point where the player should spawn when the scene is switched</param>
		public void SetDestination(string nameValue, string entranceFlagValue)
		{
			useDestinationIndex = false;
			destinationName = nameValue;
			// The index is also filled from the build list. Unity returns -1 for a path missing
			// from the build settings, but that value is unused while useDestinationIndex is
			// false.
			destinationIndex = SceneUtility.GetBuildIndexByScenePath(nameValue);
			entranceFlag = entranceFlagValue;
		}

		/// <summary>
		/// Initializes a scene transition process.
		/// </summary>
		public void GoToDestination()
		{
			// Returns only when a transition is listed and one survives the purge of destroyed
			// entries. If the list holds only destroyed objects, it is cleaned and the change goes
			// ahead.
			if (IsBusy && ValidateTransitionActive())
			{
				return;
			}

			switch (transition)
			{
				case TransitionType.Immediate:
					CommitToScene();
					break;
				case TransitionType.FadeToColor:
					// The fade prefab is loaded from Resources on every call and must carry a
					// SceneTransition component.
					var fadeTransition = Resources.Load<GameObject>("Transitions/Fade");
					InitializeTransition(UnityEngine.Object.Instantiate(fadeTransition, Vector3.zero, Quaternion.identity));
					break;
				case TransitionType.Animation:
					// animationPrefab must be assigned when transition is Animation.
					InitializeTransition(UnityEngine.Object.Instantiate(animationPrefab, Vector3.zero, Quaternion.identity));
					break;
				default:
					// Reached only for a value outside the enum, such as an integer cast to
					// TransitionType.
					throw new ArgumentOutOfRangeException();
			}
		}

		private void InitializeTransition(GameObject transitionObject)
		{
			// Without the component, the instantiated object stays in the scene, an error is
			// logged and no scene change starts.
			if (transitionObject.TryGetComponent(out SceneTransition transition))
			{
				transition.Initialize(this);
			}
			else
			{
				Debug.LogError("No SceneTransition component found on: " + transitionObject.name);
			}
		}

		public void CommitToScene()
		{
			// Set before the event so OnCommit handlers already see the new flag.
			ActiveEntranceFlag = entranceFlag;
			InvokeSceneChangeEvent(new SceneChangeEventArgs(SceneChangeContext.OnCommit, this));
			
			if (useDestinationIndex)
			{
				// SaveFile.CurrentSave is dereferenced without a check, so the Notify flag
				// requires a loaded save.
				if (notifySaveOnChange.HasFlag(NotifyType.Notify))
				{
					SaveFile.CurrentSave.GameState.SetAtSceneIndex(destinationIndex, entranceFlag);
				}
				
				// LoadScene finishes the load on a later frame, so the save write below runs while
				// the old scene is still active.
				SceneManager.LoadScene(destinationIndex);
			}
			else
			{
				if (notifySaveOnChange.HasFlag(NotifyType.Notify))
				{
					SaveFile.CurrentSave.GameState.SetAtSceneName(destinationName, entranceFlag);
				}
				
				SceneManager.LoadScene(destinationName);
			}

			// Save does not depend on Notify: with Save alone, the file is written without the new
			// destination.
			if (notifySaveOnChange.HasFlag(NotifyType.Save))
			{
				SaveFile.WriteSave();
			}
		}

		/// <summary>
		/// Registers an active scene transition object. Call this when a transition has been initialized. While active,
		/// scene changing is disabled to prevent weird behavior when multiple changes happen simultaneously.
		/// </summary>
		/// <param name="sceneTransition">The active transition object</param>
		public static void AddTransition(SceneTransition sceneTransition)
		{
			// Duplicates are skipped, so each transition counts once toward IsBusy.
			if (!ActiveTransitions.Contains(sceneTransition))
			{
				ActiveTransitions.Add(sceneTransition);
			}
		}

		/// <summary>
		/// De-Registers an active scene transition object. Call this when a transition has completed.
		/// </summary>
		/// <param name="sceneTransition">The active transition object</param>
		public static void RemoveTransition(SceneTransition sceneTransition)
		{
			// Removing a transition that was never added does nothing.
			if (ActiveTransitions.Contains(sceneTransition))
			{
				ActiveTransitions.Remove(sceneTransition);
			}
		}

		/// <summary>
		/// Gets whether or not any scene change is currently in progress.
		/// </summary>
		/// <returns>True when a transition is in progress</returns>
		public static bool IsBusy => ActiveTransitions.Count > 0;

		/// <summary>
		/// Deletes any null entries from `ActiveTransitions`. If the transition is not null, returns TRUE.
		/// </summary>
		/// <returns>True if there is still an active transition remaining, false if not.</returns>
		public static bool ValidateTransitionActive()
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited. The null
			// test uses Unity's object equality, so a destroyed transition counts as null.
			for (var i = ActiveTransitions.Count - 1; i >= 0; i--)
			{
				if (ActiveTransitions[i] == null)
				{
					ActiveTransitions.RemoveAt(i);
				}
			}

			return ActiveTransitions.Count > 0;
		}

		public static void InvokeSceneChangeEvent(SceneChangeEventArgs args)
		{
			// Synchronous: every subscriber runs before this returns.
			SceneChangeEvent.Invoke(args);
		}
	}
}
