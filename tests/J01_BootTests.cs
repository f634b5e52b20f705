using System;
using System.IO;
using ObraNex.ENA4;
using Xunit;

namespace Game.Tests
{
	public class J01_BootTests
	{
		[Fact]
		public void J01_Boot()
		{
			// Start the game as a new user would, on an empty data folder.
			string dataPath = Path.Combine(Path.GetTempPath(), "game-boot-" + Guid.NewGuid().ToString("N"));
			string output = TestHost.RunExample(dataPath);
			Assert.Contains("Active scene: Outworld", output);
			Assert.True(File.Exists(Path.Combine(dataPath, "saves/global/save_info")));
			Assert.True(File.Exists(Path.Combine(dataPath, "saves/global/save_0")));

			// A meta save whose cold open is marked seen boots into the menu.
			TestHost.Start();
			string ownMeta = Path.Combine(TestHost.DataPath, "saves/global/save_info");
			MetaSaveFile.Current.SetColdOpenSeen();
			MetaSaveFile.WriteSave();
			File.Copy(ownMeta, Path.Combine(dataPath, "saves/global/save_info"), true);
			Assert.Contains("Active scene: Menu", TestHost.RunExample(dataPath));
		}
	}
}
