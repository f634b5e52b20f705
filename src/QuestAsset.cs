/*
 * Wraps a serialized Quest in a ScriptableObject asset and converts to it implicitly; a null asset
 * converts to null.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	[CreateAssetMenu(fileName = "New Quest", menuName = "ENA Dream BBQ/Game/Quest")]
	public class QuestAsset : ScriptableObject
	{
		[SerializeField] private Quest quest;

		public Quest Quest => quest;

		public static implicit operator Quest(QuestAsset asset)
			=> asset != null ? asset.quest : null;
	}
}
