/*
 * Shows a randomly chosen sprite that fades out while the player is inside its trigger and fades
 * back to its starting opacity when the player leaves. The trigger callbacks set a goal opacity
 * and a dirty flag. Update passes MoveTowardsAlpha a step of deltaTime times fadeSpeed and stops
 * once alpha is within 0.0001 of the goal.
 */
using System.Collections.Generic;
using LMirman.Utilities;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	public class SmokePersonController : MonoBehaviour
	{
		private const string PlayerTag = "Player";
		[SerializeField]
		private float fadeSpeed = 4;
		[SerializeField]
		private List<Sprite> spriteOptions = new List<Sprite>();

		private bool alphaDirty;
		private float defaultOpacity;

		private float goalOpacity = 1;

		private SpriteRenderer spriteRenderer;

		private void Start()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			defaultOpacity = spriteRenderer.color.a;
			// The integer overload of Random.Range excludes the upper bound, so for a non-empty
			// list the index is always valid.
			int randomIndex = Random.Range(0, spriteOptions.Count);
			spriteRenderer.sprite = spriteOptions[randomIndex];
			spriteRenderer.renderingLayerMask = (uint)((LayerMask)randomIndex).value;
			if (spriteRenderer == null) Destroy(this);
		}

		private void Update()
		{
			if (!alphaDirty) return;

			spriteRenderer.color =
				spriteRenderer.color.MoveTowardsAlpha(goalOpacity, Time.deltaTime * fadeSpeed);
			alphaDirty = Mathf.Abs(goalOpacity - spriteRenderer.color.a) > 0.0001f;
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.CompareTag(PlayerTag))
			{
				goalOpacity = 0;
				alphaDirty = true;
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.CompareTag(PlayerTag))
			{
				goalOpacity = defaultOpacity;
				alphaDirty = true;
			}
		}
	}
}
