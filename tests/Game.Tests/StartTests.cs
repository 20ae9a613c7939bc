using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void J1_BootLoadsTheMainMenuWithThePersistentGame()
		{
			using (GameRun run = new GameRun())
			{
				Assert.Equal(Boot.BootScene, Application.loadedLevelName);
				run.Wait(2f);
				Assert.Equal("MainMenu", Application.loadedLevelName);
				Assert.True(BsGame.InstanceExists);
				Assert.True(BSPlayerStats.InstanceExists);
				Assert.True(BsGUIManager.Instance.Ready);
				Assert.NotNull(BsGame.Instance.UICamera);
				Assert.True(BsMainMenu.InstanceExists);
			}
		}
	}
}
