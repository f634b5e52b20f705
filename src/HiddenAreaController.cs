/*
 * Each area adds its GameObject to a shared static list in Awake and, by default, hides itself.
 * The static Reveal shows or hides every listed area at once. UpdateAreaState toggles a single
 * area, and OnDestroy takes the area back out of the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class HiddenAreaController : MonoBehaviour
	{
		[SerializeField] 
		private bool disableOnWake = true;
		
		private static readonly List<GameObject> HiddenAreas = new List<GameObject>();

		private void Awake()
		{
			// The Contains check keeps one entry per object.
			if (!HiddenAreas.Contains(gameObject)) HiddenAreas.Add(gameObject);
			if (disableOnWake) gameObject.SetActive(false);
		}

		public void UpdateAreaState(bool show)
		{
			gameObject.SetActive(show);
		}

		private void OnDestroy()
		{
			if (HiddenAreas.Contains(gameObject)) HiddenAreas.Remove(gameObject);
		}

		public static void Reveal(bool show = true)
		{
			foreach (var hiddenArea in HiddenAreas)
			{
				// Entries that Unity reports as destroyed are skipped.
				if (hiddenArea != null) hiddenArea.SetActive(show);
			}
		}
	}
}
