/*
 * Loads the Yarn project through Addressables, blocking until done, the first time this class is
 * used.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using Yarn.Unity;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public static class HUDDialogueProjectManager
	{
		public static readonly YarnProject YarnProject;

		private const string AssetPath = "Yarn/ENA4 Release";

		static HUDDialogueProjectManager()
		{
			var op = Addressables.LoadAssetAsync<YarnProject>(AssetPath);
			op.WaitForCompletion();
			YarnProject = op.Result;
		}
		/// <summary>
		/// Calling it runs the static constructor if it has not yet run, so the load happens at a
		/// chosen moment.
		/// </summary>
		public static void Initialize()
		{
			
		}
	}
}
