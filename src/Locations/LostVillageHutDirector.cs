/*
 * Coordinates the huts under it. Each interaction raises an inspection music parameter, and once
 * the count reaches the number of huts it sets a dialogue flag and unlocks an achievement. Special
 * hut animations are handed out randomly, each at most once.
 */
using System;
using System.Collections.Generic;
using ObraNex.ENA4.Audio.Components;
using UnityEngine;
using UnityEngine.Timeline;

namespace ObraNex.ENA4.Locations
{
	public class LostVillageHutDirector : MonoBehaviour
	{
		[SerializeField] private TimelineAsset[] specialAnimationsSet;
		[SerializeField] private MusicControllerTargeter musicControllerTargeter;
		
		private readonly List<TimelineAsset> pendingSpecialAnimations = new List<TimelineAsset>();

		private System.Random random;
		private int interactionCount;

		private LostVillageHut[] huts;

		private const string MusicParamKey = "Inspection";
		private const string CheckAllWrongHutsAchievementKey = "ACH_LOST_VILLAGE_PAIN";

		private void Awake()
		{
			// Seeding from the save hash gives the same special animation order each time the same
			// save loads.
			int randomSeed = SaveRandomizer.GetRandomSeed(SaveFile.CurrentSave.SaveHash, "lost_village_hut_animations");
			random = new System.Random(randomSeed);
			
			interactionCount = 0;
			
			huts = GetComponentsInChildren<LostVillageHut>();

			pendingSpecialAnimations.Clear();
			foreach (var specialAnimation in specialAnimationsSet)
			{
				pendingSpecialAnimations.Add(specialAnimation);
			}
		}

		public void OnHutInteracted()
		{
			void UpdateMusic(string param, float value)
			{
				if (musicControllerTargeter == null)
					return;
				
				if (FMODUnity.RuntimeManager.GetEventDescription(musicControllerTargeter.Target.EventEmitter.EventReference).isValid())
				{
					musicControllerTargeter.Target.EventEmitter.SetParameter(param, value);
				}
			}
			
			// The count is raised before the switch, so the first interaction sets 0.5, the second
			// 0.75 and every later one 1.
			interactionCount++;

			switch (interactionCount)
			{
				case 0:
					UpdateMusic(MusicParamKey, 0f);
					break;
				case 1:
					UpdateMusic(MusicParamKey, 0.5f);
					break;
				case 2:
					UpdateMusic(MusicParamKey, 0.75f);
					break;
				default:
					UpdateMusic(MusicParamKey, 1f);
					break;
			}

			// With three huts this holds from the third interaction on and repeats on each further
			// one.
			if (interactionCount >= huts.Length)
			{
				SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$LV_allHutsChecked", true, true);
				Achievements.UnlockAchievement(CheckAllWrongHutsAchievementKey);
			}
		}

		public bool TryPopRandomAnimation(out TimelineAsset pickedAsset)
		{
			if (pendingSpecialAnimations.Count <= 0)
			{
				pickedAsset = null;
				return false;
			}
			
			// Next excludes its upper bound, so any pending index can be picked; removing it
			// afterwards keeps each animation from repeating.
			int index = random.Next(0, pendingSpecialAnimations.Count);

			pickedAsset = pendingSpecialAnimations[index];

			pendingSpecialAnimations.RemoveAt(index);

			return true;
		}
	}
}
