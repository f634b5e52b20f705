using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A form the player can take: the config that drives the body while transformed and the model
	/// shown in its place.
	/// </summary>
	[CreateAssetMenu(fileName = "New Transformation", menuName = "ENA Dream BBQ/Player/Transformation")]
	public class Transformation : ScriptableObject
	{
		[SerializeField, Tooltip("Reported as the player's transformation key while this transformation is active.")]
		private string key;
		[SerializeField, Tooltip("When false, characters can't be talked to while transformed.")]
		private bool canCommunicate = true;
		[SerializeField, Required, Tooltip("Replaces the player's config while transformed.")]
		private PlayerConfig playerConfig;
		[SerializeField, Required, Tooltip("Spawned under the player's third person model while transformed.")]
		private GameObject transformationAppearance;

		public string Key => key;
		public bool CanCommunicate => canCommunicate;
		public PlayerConfig PlayerConfig => playerConfig;
		public GameObject TransformationAppearance => transformationAppearance;
	}
}
