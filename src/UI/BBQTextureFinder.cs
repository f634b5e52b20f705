using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// Picks the texture that pause image effects lay over the screen, at random from the textures
	/// in Resources. The pick stays until the next LoadNewRandomTexture.
	/// </summary>
	[PublicAPI]
	public static class BBQTextureFinder
	{
		private const string TextureFolder = "BBQ Textures";

		private static Texture2D[] textures;
		private static Texture2D currentTexture;

		/// <summary>
		/// The last picked texture; the first read picks one. Null when the folder holds none.
		/// </summary>
		public static Texture2D CurrentTexture
		{
			get
			{
				if (currentTexture == null)
				{
					LoadNewRandomTexture();
				}
				return currentTexture;
			}
		}

		/// <summary>
		/// Picks another texture than the current one whenever the folder holds more than one.
		/// </summary>
		public static void LoadNewRandomTexture()
		{
			if (textures == null || textures.Length == 0)
			{
				textures = Resources.LoadAll<Texture2D>(TextureFolder);
			}

			if (textures.Length == 0)
			{
				currentTexture = null;
				return;
			}

			Texture2D previous = currentTexture;
			int index = Random.Range(0, textures.Length);
			if (textures.Length > 1 && textures[index] == previous)
			{
				// Steps to the next texture so the same one is never picked twice in a row.
				index = (index + 1) % textures.Length;
			}
			currentTexture = textures[index];
		}
	}
}
