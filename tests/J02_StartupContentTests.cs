using FMODUnity;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class J02_StartupContentTests
	{
		[Fact]
		public void J02_StartupContent()
		{
			// The boot hooks load the banks, the dialogue project and the input manager.
			TestHost.Start();
			Assert.True(RuntimeManager.HasBankLoaded("Master"));
			Assert.NotNull(HUDDialogueProjectManager.YarnProject);
			Assert.True(ReInput.isReady);

			// In a level with its camera rig, the content spawner brings in the HUD and the overlays, then removes itself.
			TestHost.CameraRig();
			TestHost.Add<ContentSpawner>();
			TestHost.Step();
			Assert.NotNull(Object.FindObjectOfType<HUDDialogue>());
			Assert.NotNull(Object.FindObjectOfType<GameOverlays>());
			Assert.Null(Object.FindObjectOfType<ContentSpawner>());
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
