using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Rendering
{
	/// <summary>
	/// Plays the timeline of the director beside it as a cutscene. The player is held under a
	/// Cutscene restriction from the start of the play until the director stops, reaches its end
	/// while holding, is skipped or this component is disabled.
	/// </summary>
	[RequireComponent(typeof(PlayableDirector))]
	[AddComponentMenu("ENA/ Cinematics/Timeline Cinematic")]
	public class TimelineCinematic : MonoBehaviour
	{
		/// <summary>
		/// In the order they started; the last one is the current cinematic.
		/// </summary>
		private static readonly List<TimelineCinematic> ActiveCinematics = new List<TimelineCinematic>();

		[SerializeField, Tooltip("Can the player skip this cutscene from the skip overlay?")]
		private bool skippable = true;

		private PlayableDirector director;

		public static bool AnyCinematicActive => CurrentCinematic != null;

		/// <summary>
		/// The cinematic started most recently of those still playing, or null.
		/// </summary>
		public static TimelineCinematic CurrentCinematic => ActiveCinematics.Count > 0 ? ActiveCinematics[ActiveCinematics.Count - 1] : null;

		public static PlayableDirector CurrentDirector => CurrentCinematic != null ? CurrentCinematic.director : null;

		public bool IsActive { get; private set; }

		private void Awake()
		{
			director = GetComponent<PlayableDirector>();
		}

		private void OnEnable()
		{
			director.stopped += DirectorOnStopped;
		}

		private void OnDisable()
		{
			director.stopped -= DirectorOnStopped;
			EndCutscene();
		}

		private void Update()
		{
			// A holding director never stops by itself, so its end is where the cutscene ends.
			if (IsActive && director.extrapolationMode == DirectorWrapMode.Hold && director.time >= director.duration)
			{
				EndCutscene();
			}
		}

		/// <summary>
		/// Plays the timeline from its start; a cutscene already playing starts over.
		/// </summary>
		public void PlayCutscene()
		{
			if (director.state == PlayState.Playing)
			{
				director.Stop();
			}

			IsActive = true;
			ActiveCinematics.Remove(this);
			ActiveCinematics.Add(this);
			GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
			director.Play();

			// A director with nothing to play never starts, so nothing would ever end the cutscene.
			if (director.state != PlayState.Playing)
			{
				EndCutscene();
			}
		}

		/// <summary>
		/// Jumps a skippable cutscene to its end and ends it.
		/// </summary>
		public void NotifySkipRequest()
		{
			if (!IsActive || !skippable)
			{
				return;
			}

			director.time = director.duration;
			director.Evaluate();
			director.Stop();
			EndCutscene();
		}

		private void DirectorOnStopped(PlayableDirector stoppedDirector)
		{
			EndCutscene();
		}

		private void EndCutscene()
		{
			if (!IsActive)
			{
				return;
			}

			IsActive = false;
			ActiveCinematics.Remove(this);
			GameContext.RemoveRestriction(this);
		}
	}
}
