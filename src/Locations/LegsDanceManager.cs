/*
 * Counts music beats and, after a random number of them, plays one randomly chosen child timeline.
 * It ignores beats until that timeline stops and then starts a fresh count.
 */
using NaughtyAttributes;
using ObraNex.ENA4.Audio.Components;
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Locations
{
	public class LegsDanceManager : MonoBehaviour
	{
		private PlayableDirector[] danceEnsembles;
		private PlayableDirector targetEnsemble;

		[SerializeField, MinMaxSlider(0, 100), Tooltip("Minimum and maximum beats between dance numbers.")]
		private Vector2Int beatCountBounds = new Vector2Int(20, 40);

		private bool reactToBeats = false;

		private int beatsTillDance = 0;
		private int beatCount = 0;

		private void Start()
		{
			danceEnsembles = GetComponentsInChildren<PlayableDirector>();
			// Integer Random.Range excludes the upper bound, so with the default 20 to 40 this
			// picks 20 through 39 beats.
			beatsTillDance = GetRandomCount(beatCountBounds);
		}

		private void OnEnable()
		{
			reactToBeats = true;
			MusicController.BeatEvent += BeatTrigger;
		}

		private void OnDisable()
		{
			MusicController.BeatEvent -= BeatTrigger;
		}

		private void BeatTrigger()
		{
			if (!reactToBeats)
				return;
			
			// After a dance starts, the count resets to zero and the increment below makes it 1,
			// so the triggering beat counts toward the next wait.
			if (beatCount >= beatsTillDance)
			{
				targetEnsemble = GetRandomEnsembleDirector(danceEnsembles);
				reactToBeats = false;
				targetEnsemble.stopped += OnDanceNumberFinished;
				targetEnsemble.Play();
				beatCount = 0;
				beatsTillDance = GetRandomCount(beatCountBounds);
			}

			beatCount++;
		}

		private void OnDanceNumberFinished(PlayableDirector director)
		{
			reactToBeats = true;
			director.stopped -= OnDanceNumberFinished;
		}

		private PlayableDirector GetRandomEnsembleDirector(PlayableDirector[] ensembles)
		{
			return ensembles[(int) Random.Range(0f, ensembles.Length)];
		}

		private int GetRandomCount(Vector2Int bounds)
		{
			return Random.Range(bounds.x, bounds.y);
		}
	}
}
