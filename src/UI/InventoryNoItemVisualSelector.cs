/*
 * Puts one sprite on an Image, chosen by index from the sprites array. Before the first choice,
 * the array is shuffled with a seed built from the hardware hash and a fixed key. Each index
 * therefore maps to the same sprite on a given machine. Start applies backgroundIndex unless
 * SetSpriteByIndex has already run.
 */
#nullable enable
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	[RequireComponent(typeof(Image))]
	public class InventoryNoItemVisualSelector : MonoBehaviour
	{
		[SerializeField]
		[NaughtyAttributes.Required]
		private Image? image;
		[SerializeField]
		private int backgroundIndex;
		[SerializeField]
		private Sprite[] sprites = Array.Empty<Sprite>();

		private const string SaveRandomizerKey = "inventory_no-item-visual";

		private bool hasInitialized;

		private void Start()
		{
			if (!hasInitialized)
			{
				SetSpriteByIndex(backgroundIndex);
			}
		}

		public void SetSpriteByIndex(int index)
		{
			Initialize();
			// Out-of-range indices clamp to the ends; with 3 sprites, index 7 becomes 2 and -1
			// becomes 0.
			index = Math.Clamp(index, 0, sprites.Length - 1);
			
			image!.sprite = sprites[index];
		}
		
		private void Initialize()
		{
			if (hasInitialized) return;
			
			var random = new System.Random(SaveRandomizer.IdentifyHash(SaveRandomizerHashes.HardwareHash, SaveRandomizerKey));

			// Each position swaps with a position from the seeded generator, so the shuffle
			// repeats across runs.
			for (int i = 0; i < sprites.Length; i++)
			{
				int j = random.Next(sprites.Length);
				(sprites[i], sprites[j]) = (sprites[j], sprites[i]);
			}

			hasInitialized = true;
		}
	}
}
