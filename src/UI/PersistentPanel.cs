/*
 * A panel that keeps its GameObject active; hiding it only makes its listed selectables
 * non-interactable.
 */
using UnityEngine;
using LMirman.Utilities.UI;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	public class PersistentPanel : Panel
	{
		[SerializeField]
		private Selectable[] selectables = null;

		public override void SetActive(bool value)
		{
			gameObject.SetActive(true);
			foreach (var selectable in selectables)
			{
				selectable.interactable = value;
			}
		}
	}
}
