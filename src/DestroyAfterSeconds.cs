/*
 * Destroys its GameObject a serialized, non-negative number of seconds after Start, five by
 * default.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	public sealed class DestroyAfterSeconds : MonoBehaviour
	{
		[SerializeField, Min(0f)]
		private float timeUntilDestruction = 5f;

		private void Start()
		{
			Destroy(gameObject, timeUntilDestruction);
		}
	}
}
