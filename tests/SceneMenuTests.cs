using System;
using System.Collections.Generic;
using FMODUnity;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	internal static class SceneMenuKit
	{
		/// <summary>A left click on the button at the path: it acts only if the button is interactable.</summary>
		public static void Click(GameObject root, string path) => root.transform.Find(path).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));

		public static bool BusPaused(string path)
		{
			RuntimeManager.GetBus(path).getPaused(out bool paused);
			return paused;
		}
	}

	public class J28_SceneChangeTests
	{
		[Fact]
		public void J28_SceneChange()
		{
			TestHost.Start();
			SaveFile.LoadSave(0);
			SceneEntrance north = null;
			EngineHost.SceneBuilders["Hub"] = _ =>
			{
				TestHost.Add<SceneEntrance>("Default").SetValues(true, string.Empty);
				north = TestHost.Add<SceneEntrance>("North");
				north.SetValues(false, "north");
			};
			List<SceneChanger.SceneChangeContext> stages = new List<SceneChanger.SceneChangeContext>();
			Action<SceneChanger.SceneChangeEventArgs> record = args => stages.Add(args.context);
			// The event is static; it is removed in finally so later tests do not add to this
			// list.
			SceneChanger.SceneChangeEvent += record;
			try
			{
				// NotifyAndSave makes the change write slot 0, read back at the end of the test.
				SceneChanger changer = new SceneChanger("Hub", Color.black, 0.25f, 0.25f, SceneChanger.NotifyType.NotifyAndSave);
				changer.SetDestination("Hub", "north");
				SceneGateway gateway = TestHost.Add<SceneGateway>();
				// A trigger collider, so the player's body entering raises a trigger event and not
				// a collision.
				gateway.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				TestHost.Set(gateway, "sceneChanger", changer);
				// Player control is taken away during the change and must come back after it.
				TestHost.Set(gateway, "restrictPlayer", true);

				// The player's body walks into the gateway.
				GameObject player = new GameObject("Player");
				// Unity raises trigger events only when one of the two colliders has a Rigidbody.
				player.AddComponent<Rigidbody>();
				player.AddComponent<BoxCollider>();
				player.AddComponent<PlayerRegionObserver>();
				TestHost.Step(2);
				Assert.True(SceneChanger.IsBusy);
				Assert.False(GameContext.CanControlPlayer);
				// Two frames in, the change has started and the destination is not yet the active
				// scene.
				Assert.NotEqual("Hub", SceneManager.GetActiveScene().name);

				Assert.True(EngineHost.StepUntil(() => stages.Contains(SceneChanger.SceneChangeContext.TransitionComplete), 120));
				Assert.Equal("Hub", SceneManager.GetActiveScene().name);
				Assert.Equal("north", SceneChanger.ActiveEntranceFlag);
				// The flag resolves to the north entrance, not to the default one registered
				// first.
				Assert.Same(north, SceneEntrance.FindEntranceWithFlag(SceneChanger.ActiveEntranceFlag));
				Assert.False(SceneChanger.IsBusy);
				Assert.True(GameContext.CanControlPlayer);
				SaveFileData written = SaveFile.PeekSave(0);
				Assert.Equal("Hub", written.GameState.GetDestinationScene());
				Assert.Equal("north", written.GameState.SavedSceneEntrance);
			}
			finally
			{
				SceneChanger.SceneChangeEvent -= record;
				// Removed so other tests that load Hub do not get these entrances.
				EngineHost.SceneBuilders.Remove("Hub");
				SaveFile.ResetGame();
			}
		}
	}

	public class J30_PauseAndOverlaysTests
	{
		[Fact]
		public void J30_PauseAndOverlays()
		{
			OverlayManager overlays = TestHost.SpawnOverlays();
			OverlayInterface pause = overlays.GetInterface("pause_menu");
			TestHost.Press(RewiredConsts.ActionID.Pause);
			Assert.True(pause.GetComponent<Canvas>().enabled);

			// Closed by its key, the menu is hidden and its buttons do nothing.
			TestHost.Press(RewiredConsts.ActionID.Pause);
			Assert.False(pause.IsOpen);
			Assert.False(pause.GetComponent<Canvas>().enabled);
			// The menu is hidden, so the click must not open a confirmation window.
			SceneMenuKit.Click(pause.gameObject, "Panels/main/Quit");
			Assert.Null(pause.GetComponentInChildren<ENAConfirmationWindow>());

			TestHost.Press(RewiredConsts.ActionID.Pause);
			Assert.Same(pause, overlays.ActiveInterface);
			Assert.True(TimeManager.IsPaused);
			// Pausing stops game time and pauses the music bus.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(SceneMenuKit.BusPaused("bus:/Music"));
			Assert.False(GameContext.CanControlPlayer);

			// Return to menu asks first; cancelling keeps the game paused here.
			SceneMenuKit.Click(pause.gameObject, "Panels/main/Return To Menu");
			ENAConfirmationWindow window = pause.GetComponentInChildren<ENAConfirmationWindow>();
			window.Cancel();
			TestHost.Step(3);
			Assert.True(pause.IsOpen);
			Assert.NotEqual("Menu", SceneManager.GetActiveScene().name);

			SceneMenuKit.Click(pause.gameObject, "Panels/main/Return To Menu");
			window = pause.GetComponentInChildren<ENAConfirmationWindow>();
			window.Confirm();
			// The first Confirm comes too soon and the window stays open; only the Confirm after
			// the 70 steps goes through.
			Assert.True(window.IsOpen);
			TestHost.Step(70);
			window.Confirm();
			Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Menu", 200));
			TestHost.Step();
			Assert.False(TimeManager.IsPaused);
			// Leaving to the menu resumes time and audio even though the pause menu never closed
			// itself.
			Assert.Equal(1f, Time.timeScale);
			Assert.False(SceneMenuKit.BusPaused("bus:/Music"));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	public class J31_InventoryScreenTests
	{
		[Fact]
		public void J31_InventoryScreen()
		{
			OverlayManager overlays = TestHost.SpawnOverlays();
			// Starting from a reset save, the item list holds only the two grants below.
			SaveFile.ResetGame();
			try
			{
				Inventory.GrantItem("item_chocolates", 3);
				Inventory.GrantItem("equip_lantern");
				TestHost.Step(60, 0.25f); // the item popups play first
				Quests.ActivateQuest("missingWitch");
				SaveDataDialogueLog.Entry entry = new SaveDataDialogueLog.Entry("Witch", SaveDataDialogueLog.Priority.Standard);
				entry.RecordLine("Witch: where did I go?");
				SaveFile.CurrentSave.DialogueLog.AddEntry(entry);

				TestHost.Press(RewiredConsts.ActionID.Inventory);
				InventoryOverlay inventory = Assert.IsType<InventoryOverlay>(overlays.ActiveInterface);
				TestHost.Step(200);
				// The pause image behind the screen lays an overlay texture over it.
				Material pauseImage = GameOverlays.Self.Visuals.InventoryPauseImage.GetComponent<Image>().material;
				Assert.NotNull(pauseImage.GetTexture(Shader.PropertyToID("_OverlayTex")));
				Transform tabs = inventory.transform.Find("Functionality/Tabs");
				List<string> shown = new List<string>();
				foreach (InventoryItemElement element in tabs.Find("items").GetComponentsInChildren<InventoryItemElement>())
				{
					Item item = TestHost.Get<Item>(element, "item");
					if (item != null)
					{
						shown.Add(item.Key + " " + TestHost.Get<TMPro.TextMeshProUGUI>(element, "countText").text);
					}
				}
				// Sorted so the check does not depend on the grid's element order.
				shown.Sort();
				// The lantern was granted without a count and shows empty count text, hence the
				// trailing space; the chocolates show 3.
				Assert.Equal(new[] { "equip_lantern ", "item_chocolates 3" }, shown);

				TestHost.Press(RewiredConsts.ActionID.UINextTab);
				TestHost.Step(60);
				InventoryQuestElement quest = tabs.Find("quests").GetComponentInChildren<InventoryQuestElement>();
				Assert.Equal("missingWitch", TestHost.Get<Quest>(quest, "quest").Key);

				// The history list taller than its view, as its layout would size it: the tab scrolls to the newest entry, at the bottom.
				RectTransform history = (RectTransform)tabs.Find("dialogue history/Scroll/Layout");
				// Taller than its view, so there is something to scroll.
				history.sizeDelta = new Vector2(100f, 1000f);
				TestHost.Press(RewiredConsts.ActionID.UINextTab);
				TestHost.Step(60);
				TMPro.TMP_Text line = history.GetComponentInChildren<TMPro.TMP_Text>();
				Assert.Equal("Witch: where did I go?", line.text);
				// The layout's bottom edge must meet the bottom of its viewport, to 2 decimal
				// places.
				Assert.Equal(((RectTransform)history.parent).rect.yMin, history.localPosition.y + history.rect.yMin, 2);

				TestHost.Press(RewiredConsts.ActionID.Inventory);
				TestHost.Step(60);
				Assert.Null(overlays.ActiveInterface);
				Assert.False(inventory.GetComponent<Canvas>().enabled);
				Assert.Empty(EngineHost.Exceptions);
			}
			finally
			{
				SaveFile.ResetGame();
			}
		}
	}

	/// <summary>The menu scene's objects: the panel group with its borders, the save slots and the credits.</summary>
	internal sealed class MenuScene
	{
		public readonly GameObject Root = new GameObject("Menu");
		public readonly MainMenuPanelGroup Panels;
		public readonly MenuSaveSlotUI SlotUI;
		public readonly MenuSaveSlot[] Slots = new MenuSaveSlot[3];

		public MenuScene()
		{
			TestHost.Add<EventSystem>();
			// Kept inactive while the fields are wired, so the components' Awake and OnEnable see
			// a complete setup only when it is activated below.
			Root.SetActive(false);
			Root.AddComponent<Canvas>();
			Panels = Root.AddComponent<MainMenuPanelGroup>();
			MainMenu menu = Root.AddComponent<MainMenu>();
			Root.AddComponent<PanelGroupInput>();
			MainMenuBorders borders = Root.AddComponent<MainMenuBorders>();
			foreach (string field in new[] { "bordersSizer", "topBordersRect", "bottomBordersRect", "contentMask", "topTriangleRect", "bottomTriangleRect" })
			{
				TestHost.Set(borders, field, TestHost.Child<RectTransform>(Root.transform, field));
			}
			TestHost.Set(borders, "borderLayout", new MainMenuBorders.Layout());
			MainMenuBordersAnimator animator = Root.AddComponent<MainMenuBordersAnimator>();
			TestHost.Set(animator, "fallbackLayout", new MainMenuBorders.Layout());
			TestHost.Set(animator, "borders", borders);
			TestHost.Set(animator, "panelGroup", Panels);
			TestHost.Set(animator, "emojiVisuals", new MainMenuEmojiVisual[0]);
			TestHost.Set(animator, "backButtonRect", TestHost.Child<RectTransform>(Root.transform, "Back"));

			MainMenuPanel title = Panel("title", null);
			MainMenuPanel saves = Panel("saves", title);
			CreditsMainMenu credits = Panel("credits", title).gameObject.AddComponent<CreditsMainMenu>();
			TestHost.Set(credits, "creditsRect", TestHost.Child<RectTransform>(credits, "Credits"));
			TestHost.Set(credits, "mainMenuPanelGroup", Panels);
			// A parentless panel besides title.
			Panel("null", null);

			SlotUI = saves.gameObject.AddComponent<MenuSaveSlotUI>();
			TestHost.Set(SlotUI, "mainMenu", menu);
			TestHost.Set(SlotUI, "toggleResetEmitter", saves.gameObject.AddComponent<ActionEmitter>());
			TestHost.Set(SlotUI, "headerTextMesh", TestHost.Child<TMPro.TextMeshProUGUI>(saves, "Header"));
			TestHost.Set(SlotUI, "backgroundImage", TestHost.Child<Image>(saves, "Background"));
			foreach (string particles in new[] { "resetModeParticle", "resetFinalizedParticle" })
			{
				TestHost.Set(SlotUI, particles + "System", TestHost.Child<ParticleSystem>(saves, particles));
				TestHost.Set(SlotUI, particles + "Rect", TestHost.Child<RectTransform>(saves, particles));
			}
			for (int i = 0; i < Slots.Length; i++)
			{
				MenuSaveSlot slot = Slots[i] = TestHost.Child<MenuSaveSlot>(saves, "Slot " + i);
				// Each slot's index matches its place in the array, 0 to 2.
				TestHost.Set(slot, "index", i);
				TestHost.Set(slot, "saveSlotUI", SlotUI);
				TestHost.Set(slot, "button", slot.gameObject.AddComponent<Button>());
				TestHost.Set(slot, "locationTextMesh", TestHost.Child<TMPro.TextMeshProUGUI>(slot, "Location"));
				TestHost.Set(slot, "descriptionText", TestHost.Child<TMPro.TextMeshProUGUI>(slot, "Description"));
				foreach (string image in new[] { "borderImage", "backgroundImage", "frameImage", "previewImage" })
				{
					TestHost.Set(slot, image, TestHost.Child<Image>(slot, image));
				}
				foreach (string sequence in new[] { "noDataSelectSequence", "introSelectSequence", "lonelyDoorSelectSequence", "crowdDoorSelectSequence", "horseDoorSelectSequence" })
				{
					// Each select sequence gets one frame, so none is empty.
					TestHost.Set(slot, sequence, new[] { Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero) });
				}
			}
			Root.SetActive(true);
		}

		public string Current => Panels.CurrentItem.Key;

		/// <summary>The window a request opened under the menu's canvas.</summary>
		public ENAConfirmationWindow Window => Root.GetComponentInChildren<ENAConfirmationWindow>();

		/// <summary>Steps until the borders have turned to the target panel and opened again.</summary>
		public void StepToPanel(string key)
		{
			// Waits until the panel is current and no transition is pending, up to 600 steps; the
			// extra 60 let the borders open again.
			Assert.True(EngineHost.StepUntil(() => Current == key && Panels.TransitionTarget == null, 600), "panel " + key);
			TestHost.Step(60);
		}

		private MainMenuPanel Panel(string key, MainMenuPanel parent)
		{
			MainMenuPanel panel = TestHost.Child<MainMenuPanel>(Root.transform, key);
			TestHost.Set(panel, "parentPanel", parent);
			TestHost.Set(panel, "borderLayout", new MainMenuBorders.Layout());
			return panel;
		}
	}

	public class J29_MainMenuTests
	{
		[Fact]
		public void J29_MainMenu()
		{
			TestHost.Start();
			SaveFile.LoadSave(0);
			SaveFile.CurrentSave.GameState.SetAtSceneName("Hub", "north");
			// 3725 seconds is 1 h 2 min 5 s, the time the slot description must start with.
			TestHost.Set(SaveFile.CurrentSave.Timer, "totalGameTimeRealtime", 3725d);
			SaveFile.WriteSave();
			SaveFile.DeleteSave(1);
			try
			{
				MenuScene scene = new MenuScene();
				Assert.Equal("title", scene.Current);
				scene.Panels.TransitionToPanel("saves");
				scene.StepToPanel("saves");

				MenuSaveSlot slot = scene.Slots[0];
				Assert.Equal("HUB", TestHost.Get<TMPro.TMP_Text>(slot, "locationTextMesh").text);
				string description = TestHost.Get<TMPro.TMP_Text>(slot, "descriptionText").text;
				Assert.StartsWith("1час. 2мин. 5сек.\n", description);
				// A save written moments ago reads as one minute ago.
				Assert.Contains("1 мин. назад", description);
				// Slot 1 was deleted above, so it shows the empty-slot mark.
				Assert.Contains("+", TestHost.Get<TMPro.TMP_Text>(scene.Slots[1], "descriptionText").text);

				slot.SelectSave();
				Assert.Equal(0, scene.SlotUI.SelectedSlotIndex);
				Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Hub", 900));
				Assert.Equal(0, MetaSaveFile.Current.SaveIndex);
				Assert.Equal("north", SceneChanger.ActiveEntranceFlag);
			}
			finally
			{
				SaveFile.ResetGame();
			}
		}
	}

	public class SceneMenuRules
	{
		[Fact]
		public void SceneTransitions_EmitterNeedsAPlayerAndAnimatedTransitionKeepsItsTimings()
		{
			TestHost.Start();
			string start = SceneManager.GetActiveScene().name;
			SceneChangeEmitter emitter = TestHost.Add<SceneChangeEmitter>();
			TestHost.Set(emitter, "sceneChanger", new SceneChanger("Outworld"));
			emitter.ChangeScene();
			TestHost.Step(2);
			// Without a player, the emitter does not change the scene.
			Assert.Equal(start, SceneManager.GetActiveScene().name);

			// The transition prefab as an asset: an active root outside the live scene.
			GameObject assets = new GameObject("Assets");
			assets.SetActive(false);
			GameObject prefab = new GameObject("Animated Transition");
			prefab.transform.SetParent(assets.transform);
			prefab.AddComponent<Animator>();
			prefab.AddComponent<SceneAnimatedTransition>();
			SceneChanger changer = new SceneChanger();
			TestHost.Set(changer, "destinationName", "Outworld");
			TestHost.Set(changer, "transition", SceneChanger.TransitionType.Animation);
			TestHost.Set(changer, "animationPrefab", prefab);
			TestHost.Set(changer, "transitionEnterDuration", 0.5f);
			TestHost.Set(changer, "transitionExitDuration", 0.5f);
			TestHost.Set(changer, "notifySaveOnChange", SceneChanger.NotifyType.None);
			changer.GoToDestination();
			// A second call while the first change is busy must not start another transition; the
			// Single assertion below checks that only one exists.
			changer.GoToDestination();
			SceneAnimatedTransition transition = UnityEngine.Object.FindObjectOfType<SceneAnimatedTransition>();
			// With 0.5 seconds to enter, the new scene is not active by step 20 but is by step 35,
			// and the transition has removed itself by step 70.
			TestHost.Step(20);
			Assert.Equal(start, SceneManager.GetActiveScene().name);
			Assert.True(SceneChanger.IsBusy);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<SceneAnimatedTransition>());

			TestHost.Step(15);
			Assert.Equal("Outworld", SceneManager.GetActiveScene().name);
			Assert.True(transition.GetComponent<Animator>().GetBool("Finished Loading"));
			// Unity's overloaded equality makes a destroyed object compare equal to null, which
			// Assert.NotNull and Assert.Null would not see; hence the plain comparisons here and
			// below.
			Assert.True(transition != null);
			TestHost.Step(35);
			Assert.True(transition == null);
			Assert.False(SceneChanger.IsBusy);
		}

		[Fact]
		public void Overlays_OneOpenAtATimeAndClosingPauseRestoresTimeAndAudio()
		{
			OverlayManager overlays = TestHost.SpawnOverlays();
			SaveFile.ResetGame();
			Inventory.GrantItem("item_chocolates");
			TestHost.Step(30, 0.25f); // the item popup plays first
			try
			{
				OverlayInterface pause = overlays.GetInterface("pause_menu");
				OverlayInterface inventory = overlays.GetInterface("inventory");
				TestHost.Press(RewiredConsts.ActionID.Pause);
				Assert.Same(pause, overlays.ActiveInterface);

				// Another overlay's button only closes the open one.
				TestHost.Press(RewiredConsts.ActionID.Inventory);
				Assert.Null(overlays.ActiveInterface);
				Assert.False(inventory.IsOpen);
				Assert.False(TimeManager.IsPaused);
				Assert.Equal(1f, Time.timeScale);
				Assert.False(SceneMenuKit.BusPaused("bus:/SFX"));

				TestHost.Press(RewiredConsts.ActionID.Inventory);
				Assert.Same(inventory, overlays.ActiveInterface);
				// Switching directly closes the inventory before the pause menu becomes active.
				overlays.SetActiveInterface(pause);
				Assert.False(inventory.IsOpen);
				Assert.Same(pause, overlays.ActiveInterface);

				// Cancel closes the pause menu and resumes.
				TestHost.Press(RewiredConsts.ActionID.UICancel);
				Assert.Null(overlays.ActiveInterface);
				Assert.False(TimeManager.IsPaused);
				Assert.False(SceneMenuKit.BusPaused("bus:/Ambience"));

				// Quitting asks first.
				bool quit = false;
				Application.quitting += () => quit = true;
				TestHost.Press(RewiredConsts.ActionID.Pause);
				SceneMenuKit.Click(pause.gameObject, "Panels/main/Quit");
				pause.GetComponentInChildren<ENAConfirmationWindow>().Cancel();
				Assert.False(quit);
				SceneMenuKit.Click(pause.gameObject, "Panels/main/Quit");
				// The quit window also needs time open before its Confirm counts.
				TestHost.Step(130);
				pause.GetComponentInChildren<ENAConfirmationWindow>().Confirm();
				Assert.True(quit);
			}
			finally
			{
				// Reset whatever the outcome, so later tests run with the host running.
				EngineHost.Running = true;
				SaveFile.ResetGame();
			}
		}

		[Fact]
		public void MainMenu_ResetAndNewOnlyAfterConfirming()
		{
			TestHost.Start();
			SaveFile.LoadSave(0);
			SaveFile.WriteSave();
			SaveFile.DeleteSave(1);
			try
			{
				MenuScene scene = new MenuScene();
				scene.Panels.TransitionToPanel("saves");
				scene.StepToPanel("saves");
				ActionEmitter toggleReset = TestHost.Get<ActionEmitter>(scene.SlotUI, "toggleResetEmitter");
				toggleReset.InvokeAction(0);
				Assert.True(scene.SlotUI.IsResetMode);
				// Selecting a slot in reset mode turns on the reset particles.
				EventSystem.current.SetSelectedGameObject(scene.Slots[0].gameObject);
				TestHost.Step();
				Assert.True(TestHost.Get<ParticleSystem>(scene.SlotUI, "resetModeParticleSystem").emission.enabled);
				scene.Slots[0].SelectSave();
				scene.Window.Cancel();
				TestHost.Step();
				Assert.NotNull(SaveFile.PeekSave(0));
				scene.Slots[0].SelectSave();
				scene.Window.Confirm();
				Assert.NotNull(SaveFile.PeekSave(0));
				// As with the pause menu, a reset is not carried out by an early Confirm; it needs
				// these 160 steps before the second Confirm.
				TestHost.Step(160);
				scene.Window.Confirm();
				Assert.Null(SaveFile.PeekSave(0));
				// Reset mode ends once a reset is done.
				Assert.False(scene.SlotUI.IsResetMode);

				scene.Slots[1].SelectSave();
				scene.Window.Cancel();
				TestHost.Step();
				// Cancelling a new game leaves no slot selected.
				Assert.Equal(-1, scene.SlotUI.SelectedSlotIndex);
				scene.Slots[1].SelectSave();
				scene.Window.Confirm();
				// Unlike a reset, starting a new game on an empty slot takes the first Confirm
				// with no wait.
				Assert.Equal(1, scene.SlotUI.SelectedSlotIndex);
				Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Outworld", 900));
				Assert.NotNull(SaveFile.PeekSave(1));
				Assert.Equal(1, MetaSaveFile.Current.SaveIndex);
			}
			finally
			{
				// Leaves slot 0 loaded and slot 1 empty for the other tests.
				SaveFile.LoadSave(0);
				SaveFile.DeleteSave(1);
			}
		}

		[Fact]
		public void MainMenu_BackAndCreditsReturnToTheParentPanel()
		{
			TestHost.Start();
			MenuScene scene = new MenuScene();
			scene.Panels.TransitionToPanel("saves");
			scene.StepToPanel("saves");
			TestHost.Press(RewiredConsts.ActionID.UICancel);
			// Cancel on the saves panel heads back to its parent, title.
			Assert.Equal("title", scene.Panels.TransitionTarget);
			scene.StepToPanel("title");

			CreditsMainMenu credits = scene.Root.GetComponentInChildren<CreditsMainMenu>(true);
			// A short scroll so the credits end and return to title on their own.
			TestHost.Set(credits, "scrollTime", 1f);
			scene.Panels.TransitionToPanel("credits");
			scene.StepToPanel("credits");
			scene.StepToPanel("title");

			// Quitting asks first.
			bool quit = false;
			Application.quitting += () => quit = true;
			try
			{
				scene.Root.GetComponent<MainMenu>().RequestCloseGame();
				scene.Window.Cancel();
				TestHost.Step();
				Assert.False(quit);
				scene.Root.GetComponent<MainMenu>().RequestCloseGame();
				scene.Window.Confirm();
				Assert.True(quit);
			}
			finally
			{
				EngineHost.Running = true;
			}
		}
	}
}
