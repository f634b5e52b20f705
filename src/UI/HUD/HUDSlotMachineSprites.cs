/*
 * Asset that holds each reel symbol's sprites and the lit and unlit background sprites that the
 * slot reels read.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD
{
	[CreateAssetMenu(menuName = "ENA Dream BBQ/UI/Slot Machine Sprites")]
	public class HUDSlotMachineSprites : ScriptableObject
	{
		public enum IconType
		{
			/// <summary>
			/// Null marks no target; 0 to 6 are the values HUDSlotMachine draws with
			/// Random.Range(0, 7).
			/// </summary>
			Null = -1,
			Grape = 0,
			Orange = 1,
			Bell = 2,
			Star = 3,
			Cherry = 4,
			Apple = 5,
			TripleSeven = 6
		}
		
		[System.Serializable]
		public class SlotMachineSprite
		{
			[SerializeField] protected IconType iconType;
			[SerializeField] protected Sprite sprite;
			[SerializeField] protected Sprite blurSprite;

			public IconType IconType
			{
				get { return iconType; }
			}

			public Sprite GetSprite(bool blurred = false)
			{
				// Falls back to the sharp sprite when no blurred variant is assigned.
				return (blurred && blurSprite != null) ? blurSprite : sprite;
			}
		}
		
		[SerializeField] private Sprite unlitBackground;
		[SerializeField] private Sprite litBackground;

		public Sprite UnlitBackground => unlitBackground;
		public Sprite LitBackground => litBackground;
        
		public SlotMachineSprite[] Sprites => sprites;
		/// <summary>
		/// A repeated IconType makes the reel's lookup throw in Dictionary.Add.
		/// </summary>
		[SerializeField] private SlotMachineSprite[] sprites = new SlotMachineSprite[7];
	}
}
