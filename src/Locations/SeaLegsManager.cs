/*
 * Drives child leg animators on two independent random timers. One fires a kick trigger on a
 * random leg; the other flips a random leg between above and below water, choosing a random long
 * drop flag when it goes under.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class SeaLegsManager : MonoBehaviour
	{
		private static readonly int TriggerKick = Animator.StringToHash("Kick");
		private static readonly int BoolAboveWater = Animator.StringToHash("AboveWater");
		private static readonly int BoolLongDrop = Animator.StringToHash("LongDrop");

		private float timeTillKick;
		private float kickTimer = 0;
		
		private float timeTillTransversion;
		private float transversionTimer = 0;

		private Animator[] seaLegs;
		private Animator targetLeg;

		[SerializeField, MinMaxSlider(0, 100), Tooltip("Minimum and maximum time between leg kicks.")]
		private Vector2 kickTimeBounds = new Vector2(1, 8);
		[SerializeField, MinMaxSlider(0, 100), Tooltip("Minimum and maximum time between emersions and immersions.")]
		private Vector2 transversionTimeBounds = new Vector2(12, 25);

		private void Start()
		{
			seaLegs = GetComponentsInChildren<Animator>();
			// Both ranges shrink with leg count, so with 5 legs the default kick gap of 1 to 8
			// seconds becomes 0.2 to 1.6.
			kickTimeBounds /= seaLegs.Length;
			transversionTimeBounds /= seaLegs.Length;

			foreach (Animator seaLeg in seaLegs)
			{
				// Each leg starts above or below water with even odds.
				seaLeg.SetBool(BoolAboveWater, Random.value > 0.5f);
			}
			
			timeTillKick = GetRandomDelayTime(kickTimeBounds);
			timeTillTransversion = GetRandomDelayTime(transversionTimeBounds);
		}

		private void Update()
		{
			kickTimer += Time.deltaTime;
			transversionTimer += Time.deltaTime;

			if (kickTimer >= timeTillKick)
			{
				targetLeg = GetRandomLeg(seaLegs);
				// The kick trigger is set whatever the leg's current water state.
				targetLeg.SetTrigger(TriggerKick);
				kickTimer = 0;
				timeTillKick = GetRandomDelayTime(kickTimeBounds);
			}

			if (transversionTimer >= timeTillTransversion)
			{
				targetLeg = GetRandomLeg(seaLegs);
				bool aboveWater = targetLeg.GetBool(BoolAboveWater);
				
				if (aboveWater)
				{
					// LongDrop is only rerolled on the way down; a leg rising keeps its last
					// value.
					targetLeg.SetBool(BoolLongDrop, Random.value > 0.5f);
				}
				targetLeg.SetBool(BoolAboveWater, !aboveWater);
				
				transversionTimer = 0;
				timeTillTransversion = GetRandomDelayTime(transversionTimeBounds);
			}
		}

		private Animator GetRandomLeg(Animator[] legs)
		{
			return legs[(int) Random.Range(0f, legs.Length)];
		}

		private float GetRandomDelayTime(Vector2 bounds)
		{
			return Random.Range(bounds.x, bounds.y);
		}
	}
}
