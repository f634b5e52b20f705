/*
 * Exercises inventory, quest, achievement, collectable and supporter-content behaviour through the
 * game's own components and dev console commands. Unity frames are advanced with TestHost.Step,
 * and private fields are written and read by name through TestHost.Build, Set and Get. Each test
 * calls TestHost.Start first and then clears the items, quests or flags it uses. The current save,
 * the meta save, Quests.Lookup and GameContext restrictions are global, so the tests rely on these
 * resets instead of fresh objects, and most release what they changed in finally blocks.
 * ItemQuestKit holds one app id and a reader for the HUD's queued quest banners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LMirman.Utilities.UI;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.Locations;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>The item and quest tests' own values and readings.</summary>
	internal static class ItemQuestKit
	{
		/// <summary>
		/// J17 passes this to SteamApps.StandInGrant and then expects OwnsContent(SupporterEdition)
		/// to be true, so it must be the id that DLCOwnership checks.
		/// </summary>
		public const uint SupporterEditionAppId = 3416090;

		/// <summary>The texts of the quest banners the HUD's slot machine has queued.</summary>
		public static List<string> Banners(GameObject hud)
		{
			HUDSlotMachineMain slotMachine = hud.GetComponentInChildren<HUDSlotMachineMain>(true);
			// Reads the slot machine's private "notifications" collection and, by reflection, each
			// element's field named "text". Elements stay untyped because only that field name is
			// relied on. The list keeps enumeration order, and callers compare it in exact order.
			return TestHost.Get<IEnumerable>(slotMachine, "notifications").Cast<object>().Select(n => (string)n.GetType().GetField("text").GetValue(n)).ToList();
		}
	}

	public class J13_InventoryAndItemsTests
	{
		[Fact]
		public void J13_InventoryAndItems()
		{
			TestHost.Start();
			Inventory.PurgeItem("item_chocolates");
			// Any object can key a restriction, but RemoveRestriction needs this same instance;
			// the finally block releases it even when an assertion throws.
			object cutscene = new object();
			// The popup waits until the player has control, so it stays queued here.
			GameContext.SetRestriction(cutscene, GameContext.RestrictContext.Cutscene);
			try
			{
				// The overlay must exist before the pickup so that its notifications queue
				// receives the granted item.
				ItemAcquiredOverlay overlay = TestHost.Build<ItemAcquiredOverlay>("Item Acquired Overlay", ("animator", TestHost.Add<Animator>("Animator")));

				ItemPickupEmitter pickup = TestHost.Build<ItemPickupEmitter>("Chocolates", ("itemID", "item_chocolates"), ("quantity", 3));
				ItemInteractable interactable = pickup.gameObject.AddComponent<ItemInteractable>();
				// TriggerBehavior invokes onTrigger, so it gets an empty event; Step then lets
				// Awake and Start run.
				TestHost.Set(interactable, "onTrigger", new UnityEvent());
				TestHost.Step();

				interactable.TriggerBehavior();
				Assert.Equal(3, Inventory.GetItemCount("item_chocolates"));
				// The pickup needs two frames to be destroyed, and Unity's overloaded == then
				// treats the destroyed component as null.
				TestHost.Step(2);
				Assert.True(pickup == null);
				Assert.Equal(new[] { "item_chocolates" }, TestHost.Get<Queue<Item>>(overlay, "notifications").Select(item => item.Key));

				// Both counters are captured by the event lambdas, so the (successes, failures)
				// pair shows which branch each evaluation took.
				int successes = 0, failures = 0;
				ItemChecker checker = TestHost.Build<ItemChecker>("Checker", ("checkForItem", Items.Lookup["item_chocolates"]), ("numberOfItems", 3),
					("evaluateOnStart", true), ("onEvaluateSuccess", TestHost.Event(() => successes++)), ("onEvaluateFail", TestHost.Event(() => failures++)));
				TestHost.Step();
				// evaluateOnStart makes the first frame evaluate: 3 held against 3 required counts
				// as a success, giving (1, 0).
				Assert.Equal((1, 0), (successes, failures));

				// item_revoke with no count removes one item: 3 becomes 2. That falls below the
				// required 3, so the next Evaluate adds a failure and gives (1, 1).
				DevConsole.ProcessInput("item_revoke item_chocolates");
				Assert.Equal(2, Inventory.GetItemCount("item_chocolates"));
				checker.Evaluate();
				Assert.Equal((1, 1), (successes, failures));

				// 2 held plus 2 granted gives 4, but this is not a first grant, so no second popup
				// is queued.
				DevConsole.ProcessInput("item_grant item_chocolates 2");
				Assert.Equal(4, Inventory.GetItemCount("item_chocolates"));
				// Only the first grant of an item raises the large popup.
				Assert.Single(TestHost.Get<Queue<Item>>(overlay, "notifications"));

				DevConsole.ProcessInput("item_purge item_chocolates");
				Assert.False(Inventory.HasItem("item_chocolates"));

				// The scene's popup opens with control back; cut short by its object turning off, it closes and the next one runs.
				GameContext.RemoveRestriction(cutscene);
				// Once the restriction is lifted, the overlay in the spawned hierarchy takes three
				// frames to open.
				ItemAcquiredOverlay popup = TestHost.SpawnOverlays().GetComponentInChildren<ItemAcquiredOverlay>(true);
				DevConsole.ProcessInput("item_grant item_chocolates 1");
				TestHost.Step(3);
				Assert.True(popup.IsOpen);
				// Turning the object off and on again interrupts the open popup, which is then
				// reported closed.
				popup.gameObject.SetActive(false);
				popup.gameObject.SetActive(true);
				Assert.False(popup.IsOpen);
				// Purging first makes the next grant a first grant again, so a new popup opens and
				// the overlay is shown to continue after the interruption.
				DevConsole.ProcessInput("item_purge item_chocolates");
				DevConsole.ProcessInput("item_grant item_chocolates 1");
				TestHost.Step(3);
				Assert.True(popup.IsOpen);
			}
			finally
			{
				GameContext.RemoveRestriction(cutscene);
			}
		}

		[Fact]
		public void Items_CarryLimitIsHeldByEveryGrant()
		{
			TestHost.Start();
			Inventory.PurgeItem("item_chocolates");
			Inventory.PurgeItem("equip_board");
			// This is a count, not a list: only log lines written after this point are searched.
			int errors = DevConsole.LogHistory.Count;

			// A grant over the limit is clipped to it; a grant at the limit is refused.
			DevConsole.ProcessInput("item_grant item_chocolates 70");
			// 70 is requested and 64 is kept, which shows 64 as the chocolates limit.
			Assert.Equal(64, Inventory.GetItemCount("item_chocolates"));
			// A grant with no count adds one; at 64 it is refused and logs the capacity line.
			DevConsole.ProcessInput("item_grant item_chocolates");
			Assert.Equal(64, Inventory.GetItemCount("item_chocolates"));
			Assert.Contains(DevConsole.LogHistory.Skip(errors), line => line.Text == "Inventory at capacity of item: item_chocolates");

			// A pickup at the limit fails and its prop stays to be tried again.
			HUDDialogue.GrantItem("equip_board");
			ItemPickupEmitter pickup = TestHost.Build<ItemPickupEmitter>("Board", ("itemID", "equip_board"));
			// TryPickup returns false when there is no room. Unlike the successful pickup in J13,
			// the emitter is still alive two frames later.
			Assert.False(pickup.TryPickup());
			TestHost.Step(2);
			Assert.True(pickup != null);
			Assert.Equal(1, Inventory.GetItemCount("equip_board"));
			Assert.False(Inventory.ItemHasVacantSpace("equip_board"));

			Inventory.PurgeItem("item_chocolates");
			Inventory.PurgeItem("equip_board");
		}

		[Fact]
		public void Items_RevokeBelowZeroAndPurgeDropTheEntry()
		{
			TestHost.Start();
			Inventory.PurgeItem("item_chocolates");
			Inventory.GrantItem("item_chocolates", 2);

			// Revoking 5 from 2 clamps the count to 0, and the entry is removed from the save's
			// lookup instead of being kept at zero.
			DevConsole.ProcessInput("item_revoke item_chocolates 5");
			Assert.Equal(0, Inventory.GetItemCount("item_chocolates"));
			Assert.False(SaveFile.CurrentSave.Inventory.Lookup.ContainsKey("item_chocolates"));

			Inventory.GrantItem("item_chocolates", 5);
			Assert.Equal(5, Inventory.GetItemCount("item_chocolates"));
			// The dialogue purge likewise drops the whole entry, not just the count.
			HUDDialogue.PurgeItem("item_chocolates");
			Assert.False(SaveFile.CurrentSave.Inventory.Lookup.ContainsKey("item_chocolates"));

			int lines = DevConsole.LogHistory.Count;
			DevConsole.ProcessInput("item_revoke not_an_item");
			// An unknown name logs exactly one line, so Single fails if anything else was logged.
			Assert.Equal("No item found in database with name: not_an_item", DevConsole.LogHistory.Skip(lines).Single().Text);
		}
	}

	public class J14_QuestsTests
	{
		/// <summary>
		/// This key exists in the game's quest collection; its asset is later loaded from Resources
		/// under the same name.
		/// </summary>
		private const string Quest = "missingWitch";

		[Fact]
		public void J14_Quests()
		{
			TestHost.Start();
			// Revoking first makes StartQuest begin from an inactive quest, whatever an earlier
			// run left behind.
			Quests.RevokeQuest(Quest);
			// The HUD prefab is instantiated so that its slot machine collects quest banners; Step
			// lets it initialise.
			GameObject hud = Object.Instantiate(Resources.Load<GameObject>("HUD"));
			TestHost.Step();

			// ObjectiveAction is a private nested type, so both the array and its element are made
			// by reflection. The array is typed to that type so the field assignment matches.
			// Activator's nonPublic argument allows a private constructor, and Set fills fields by
			// name.
			Type actionType = typeof(QuestEmitter).GetNestedType("ObjectiveAction", BindingFlags.NonPublic);
			Array actions = Array.CreateInstance(actionType, 1);
			actions.SetValue(Activator.CreateInstance(actionType, true).Set(("questKey", Quest), ("objectiveKey", "witchQuest_puzzleSolved"), ("value", 1f)), 0);
			QuestEmitter emitter = TestHost.Build<QuestEmitter>("Quest Emitter", ("objectiveActions", actions));
			emitter.StartQuest(Quest);
			Assert.Equal(SaveDataPlayerQuestData.Stage.InProgress, Quests.GetQuestStage(Quest));
			Assert.Equal("witchQuest_puzzleSolved", Quests.GetCurrentObjective(Quest).Key);

			// Its only objective done, the quest completes.
			emitter.SetObjectiveCompletion(0);
			Assert.True(Quests.IsQuestCompleted(Quest));
			// Exactly two banners are expected, with no update banner between the start and the
			// completion.
			Assert.Equal(new[] { "ЗАКАЗ ПРИНЯТ", "ЗАКАЗ ВЫПОЛНЕН" }, ItemQuestKit.Banners(hud));

			QuestAsset asset = Resources.Load<QuestAsset>("Collections/Quests/missingWitch");
			QuestFailSuccessEmitter failSuccess = TestHost.Build<QuestFailSuccessEmitter>("Fail Success", ("quests", new[] { asset }));
			// Failing a completed quest leaves it completed.
			failSuccess.FailQuests();
			Assert.True(Quests.IsQuestCompleted(Quest));

			DevConsole.ProcessInput("quest_revoke missingWitch");
			Assert.True(Quests.IsQuestInactive(Quest));
			// By default an inactive quest is skipped. With appliesToInactiveQuests set to true,
			// the next FailQuests fails it, which is checked after the reload.
			failSuccess.FailQuests();
			Assert.True(Quests.IsQuestInactive(Quest));
			TestHost.Set(failSuccess, "appliesToInactiveQuests", true);
			failSuccess.FailQuests();

			// The stage is kept in the save file.
			SaveFile.WriteSave();
			// Reloading by the current save index proves that the failed stage was written to
			// disk. The quest is then revoked and saved again so the stored file no longer holds
			// it.
			SaveFile.LoadSave(MetaSaveFile.Current.SaveIndex);
			Assert.True(Quests.IsQuestFailed(Quest));
			Quests.RevokeQuest(Quest);
			SaveFile.WriteSave();
		}

		[Fact]
		public void Quests_CompleteWithTheLastObjective_UpdateBannerHonoursNotify()
		{
			TestHost.Start();
			GameObject hud = Object.Instantiate(Resources.Load<GameObject>("HUD"));
			TestHost.Step();
			// Builds a two-objective quest in memory and registers it; the finally block removes
			// it from the lookup and revokes its progress.
			ObraNex.ENA4.Quest quest = new ObraNex.ENA4.Quest().Set(("key", "s5_two_steps"),
				("objectives", new List<ObraNex.ENA4.Quest.Objective> { new ObraNex.ENA4.Quest.Objective().Set("key", "a"), new ObraNex.ENA4.Quest.Objective().Set("key", "b") }));
			Quests.Lookup[quest.Key] = quest;
			try
			{
				DevConsole.ProcessInput("quest_start s5_two_steps");
				// The current objective is the first incomplete one in list order, so completing a
				// moves it to b. The trailing false appears only here, and the expected banners
				// hold just one update across the three objective commands that do not complete
				// the quest.
				DevConsole.ProcessInput("quest_objective s5_two_steps a 1 false");
				Assert.Equal("b", Quests.GetCurrentObjective(quest.Key).Key);
				// Setting a back to 0 makes it incomplete, so it becomes current again, ahead of
				// b.
				DevConsole.ProcessInput("quest_objective s5_two_steps a 0");
				Assert.Equal("a", Quests.GetCurrentObjective(quest.Key).Key);
				// b is done but a is not: still in progress, the current objective unchanged.
				DevConsole.ProcessInput("quest_objective s5_two_steps b 1");
				Assert.True(Quests.IsQuestInProgress(quest.Key));
				DevConsole.ProcessInput("quest_objective s5_two_steps a 1");
				// With both objectives at 1 the quest completes, and a completed quest reports no
				// current objective.
				Assert.True(Quests.IsQuestCompleted(quest.Key));
				Assert.Null(Quests.GetCurrentObjective(quest.Key));
				Assert.Equal(new[] { "ЗАКАЗ ПРИНЯТ", "ЗАКАЗ ОБНОВЛЁН", "ЗАКАЗ ВЫПОЛНЕН" }, ItemQuestKit.Banners(hud));
			}
			finally
			{
				Quests.Lookup.Remove(quest.Key);
				Quests.RevokeQuest(quest.Key);
			}
		}

		[Fact]
		public void Quests_FailedStaysFailed_RevokeForgets_NoObjectiveCompletesAtOnce()
		{
			TestHost.Start();
			Quests.RevokeQuest(Quest);
			DevConsole.ProcessInput("quest_start missingWitch");
			// Once the quest has failed, neither quest_complete nor an objective command changes
			// it, and it reports no current objective.
			DevConsole.ProcessInput("quest_fail missingWitch");
			DevConsole.ProcessInput("quest_complete missingWitch");
			DevConsole.ProcessInput("quest_objective missingWitch witchQuest_puzzleSolved 1");
			Assert.True(Quests.IsQuestFailed(Quest));
			Assert.Null(Quests.GetCurrentObjective(Quest));

			DevConsole.ProcessInput("quest_revoke missingWitch");
			// Revoking removes the quest record entirely; objective progress then reads as 0 and
			// does not throw.
			Assert.False(Quests.DoesQuestExist(Quest));
			Assert.Equal(0f, Quests.GetObjectiveProgress(Quest, "witchQuest_puzzleSolved").Completion);

			// A quest that the collection does not hold has no objective, so it completes as it starts.
			DevConsole.ProcessInput("quest_start s5_not_in_collection");
			Assert.True(Quests.IsQuestCompleted("s5_not_in_collection"));
			Quests.RevokeQuest("s5_not_in_collection");
			Quests.RevokeQuest(Quest);
		}
	}

	public class J15_AchievementsTests
	{
		[Fact]
		public void J15_Achievements()
		{
			TestHost.Start();
			// Until StopStandIn runs in finally, SteamUserStats answers the unlock queries below.
			SteamManager.StartStandIn();
			try
			{
				TestHost.Step();
				CoreHumanBoardAchievement board = TestHost.Add<CoreHumanBoardAchievement>();
				// Evaluating before MarkHumanBoardAsPlaced leaves the achievement Locked; after
				// the mark, the same call unlocks it in both Achievements and SteamUserStats.
				board.EvaluateAchievement();
				Assert.Equal(Achievements.UnlockState.Locked, Achievements.GetUnlockState("ACH_CORE_CROSS_W_BOARD"));
				board.MarkHumanBoardAsPlaced();
				board.EvaluateAchievement();
				Assert.True(Achievements.GetIsUnlocked("ACH_CORE_CROSS_W_BOARD"));
				Assert.True(SteamUserStats.GetAchievement("ACH_CORE_CROSS_W_BOARD", out bool achieved) && achieved);

				// A dialogue's achievement_grant command goes the same way.
				HUDDialogue.GrantAchievement("ACH_ENA_BLINK");
				Assert.True(SteamUserStats.GetAchievement("ACH_ENA_BLINK", out achieved) && achieved);
			}
			finally
			{
				SteamManager.StopStandIn();
			}
		}

		[Fact]
		public void Achievements_UnknownKeyAndSteamOffUnlockNothing()
		{
			TestHost.Start();
			List<string> errors = new List<string>();
			// Collects only error-level log messages; the handler is detached in finally so later
			// tests are not affected.
			Application.LogCallback onLog = (message, _, type) =>
			{
				if (type == LogType.Error) errors.Add(message);
			};
			Application.logMessageReceived += onLog;

			// Steam not started: nothing answers, nothing is reported.
			Achievements.UnlockAchievement("ACH_ENA_BLINK");
			Assert.Equal(Achievements.UnlockState.Uninitialized, Achievements.GetUnlockState("ACH_ENA_BLINK"));
			Assert.Empty(errors);

			SteamManager.StartStandIn();
			try
			{
				// An unknown key resolves to the same default data object as the empty key.
				Assert.Same(AchievementsLookup.GetAchievementDataOrDefault(""), AchievementsLookup.GetAchievementDataOrDefault("ACH_NOT_A_KEY"));
				Achievements.UnlockAchievement("ACH_NOT_A_KEY");
				Assert.Equal(Achievements.UnlockState.Uninitialized, Achievements.GetUnlockState("ACH_NOT_A_KEY"));
				Assert.True(SteamUserStats.GetAchievement("ACH_NOT_A_KEY", out bool achieved) && !achieved);
				// The unknown key stays unachieved in SteamUserStats and causes exactly one error
				// log.
				Assert.Single(errors);
			}
			finally
			{
				Application.logMessageReceived -= onLog;
				SteamManager.StopStandIn();
			}
		}
	}

	public class J16_CollectablesTests
	{
		/// <summary>
		/// The only collectable key; the test asserts it is the sole entry in
		/// CollectableLookup.Keys.
		/// </summary>
		private const string Key = "hgd_default_value";

		/// <summary>
		/// Each call builds fresh objects, including a dog with an Animator that is wired into the
		/// pickup's dog and lookAt fields.
		/// </summary>
		private static HourglassDogPickup BuildDog()
		{
			GameObject dog = new GameObject("Dog");
			dog.AddComponent<Animator>();
			return TestHost.Build<HourglassDogPickup>("Hourglass Dog", ("saveKey", Key), ("dog", dog), ("lookAt", dog.transform), ("onTrigger", new UnityEvent()));
		}

		[Fact]
		public void J16_Collectables()
		{
			TestHost.Start();
			Assert.Equal(new[] { Key }, CollectableLookup.Keys);
			// Clears the found flag so the first pickup starts active.
			MetaSaveFile.Current.SetCollectableFound(Key, false);

			HourglassDogPickup pickup = BuildDog();
			TestHost.Step();
			Assert.True(pickup.gameObject.activeSelf);
			pickup.TriggerBehavior();
			Assert.True(MetaSaveFile.Current.HasCollectable(Key));

			// Written at once: the meta save read back from disk holds it.
			MetaSaveFile.LoadSave();
			Assert.True(MetaSaveFile.Current.HasCollectable(Key));
			HourglassDogPickup again = BuildDog();
			TestHost.Step();
			// A pickup built after the key was found deactivates itself during its first frame.
			Assert.False(again.gameObject.activeSelf);

			DevConsole.ProcessInput("collectable_revoke " + Key);
			Assert.False(MetaSaveFile.Current.HasCollectable(Key));
			DevConsole.ProcessInput("collectable_grant_all");
			Assert.True(MetaSaveFile.Current.HasCollectable(Key));
			DevConsole.ProcessInput("collectable_revoke_all");
			Assert.Empty(MetaSaveFile.Current.FoundCollectables);
			// Writes the emptied meta save so the found flag is not left on disk for later runs.
			MetaSaveFile.WriteSave();
		}
	}

	public class J17_SupporterContentTests
	{
		/// <summary>
		/// Keeps references to the parts BuildMenu wires, so the tests can read them after the menu
		/// refreshes.
		/// </summary>
		private sealed class Menu
		{
			public SupporterContentMenu menu;
			public SupporterContentMenuButton big;
			public SupporterCollectionMenuButton collection;
			public TMP_Text title, missing, progress;
			public Material locked;
		}

		private static Menu BuildMenu()
		{
			// The tests compare this material by reference with dogBase.material to detect the
			// locked look.
			Menu m = new Menu { locked = new Material((Shader)null) };
			m.big = TestHost.Build<SupporterContentMenuButton>("Big Content", ("aspectRatioFitter", TestHost.Add<AspectRatioFitter>("Fitter")),
				("aspectRatioCalculator", TestHost.Add<AspectRatioCalculator>("Aspect")), ("button", TestHost.Add<Button>("Button")),
				("videoIconImage", TestHost.Add<Image>("Video Icon")), ("thumbnailImage", TestHost.Add<Image>("Thumbnail")), ("lockedMaterial", m.locked));
			m.collection = TestHost.Build<SupporterCollectionMenuButton>("Collection Button", new[] { typeof(RectTransform) }, ("lockedMaterial", m.locked),
				("backgroundImage", TestHost.Add<Image>("Background")), ("dogBase", TestHost.Add<Image>("Dog Base")), ("dogSkin", TestHost.Add<Image>("Dog Skin")),
				("unseenBadge", TestHost.Add<Image>("Badge")), ("borderImage", TestHost.Add<Image>("Border")));

			m.title = TestHost.Add<TextMeshProUGUI>("Title");
			m.missing = TestHost.Add<TextMeshProUGUI>("Missing Collectable");
			m.progress = TestHost.Add<TextMeshProUGUI>("Progress");
			// menuButtons is pre-filled with the one collection button, which is also the prefab;
			// contentButtons starts empty.
			m.menu = TestHost.Build<SupporterContentMenu>("Supporter Content Menu",
				("collectionButtonParent", TestHost.Add<RectTransform>("Collections")), ("collectionButtonPrefab", m.collection.gameObject),
				("menuButtons", new List<SupporterCollectionMenuButton> { m.collection }), ("canvasGroup", TestHost.Add<CanvasGroup>("Group")),
				("actionEmitter", TestHost.Add<ActionEmitter>("Actions")), ("titleTextMesh", m.title), ("missingCollectableTextMesh", m.missing),
				("contentButtons", new SupporterContentMenuButton[0]), ("theBigContentButton", m.big), ("progressTextMesh", m.progress));
			return m;
		}

		/// <summary>
		/// Returns the initializer together with a list that records, in order, which ownership
		/// event fired.
		/// </summary>
		private static (DLCContentInitializer, List<string>) BuildInitializer()
		{
			List<string> raised = new List<string>();
			return (TestHost.Build<DLCContentInitializer>("DLC", ("contentOwnedEvent", TestHost.Event(() => raised.Add("owned"))),
				("contentNotOwnedEvent", TestHost.Event(() => raised.Add("not owned")))), raised);
		}

		/// <summary>
		/// Each call builds a new popup. FindObjectOfType returns an active confirmation window, so
		/// the test relies on it being the window this popup opened.
		/// </summary>
		private static ENAConfirmationWindow Popup(MainMenuPanelGroup panels)
		{
			MainMenuSupporterPopup popup = TestHost.Build<MainMenuSupporterPopup>("Supporter Popup", ("mainMenuPanelGroup", panels));
			popup.AttemptToDisplayPopup();
			return Object.FindObjectOfType<ENAConfirmationWindow>();
		}

		[Fact]
		public void J17_SupporterContent()
		{
			TestHost.Start();
			MetaSaveFile.Current.SetCollectableFound("hgd_default_value");
			try
			{
				// The menu opened before the content has loaded shows an empty set.
				Menu m = BuildMenu();
				// With no loader yet, the progress text reads as an empty set.
				Assert.StartsWith("0/0 - 0", m.progress.text);
				// Deactivating the menu means the later reactivation refreshes it with loaded
				// content.
				m.menu.gameObject.SetActive(false);

				// The loader and initializer start on the same Step. StartStandIn has not been
				// called yet, so only the not-owned event fires.
				TestHost.Add<SupporterContentLoader>();
				(_, List<string> raised) = BuildInitializer();
				TestHost.Step();
				Assert.Equal(new[] { "not owned" }, raised);

				// Not owned: the dog was found, yet the collection stays locked.
				m.menu.gameObject.SetActive(true);
				// Without ownership the title stays hidden and the missing-collectable text shows,
				// even though the dog was found.
				Assert.Equal("Dog ??", m.title.text);
				Assert.True(m.missing.enabled);
				Assert.False(TestHost.Get<Button>(m.big, "button").interactable);
				Assert.StartsWith("0/1", m.progress.text);
				Image dog = TestHost.Get<Image>(m.collection, "dogBase");
				Assert.True(dog.enabled);
				Assert.Same(m.locked, dog.material);

				// The popup offers the store; either answer goes back to the extras.
				MainMenuPanelGroup panels = TestHost.Build<MainMenuPanelGroup>("Panels");
				ENAConfirmationWindow window = Popup(panels);
				Assert.Equal("<size=33>Показать магазин", window.CurrentRequest.ConfirmText);
				window.Confirm();
				// Confirming sends the panel group to the extras panel.
				Assert.Equal("extras", panels.TransitionTarget);

				// Only a test's own grant unlocks.
				SteamManager.StartStandIn();
				// Ownership comes only from this explicit grant made after StartStandIn.
				SteamApps.StandInGrant(ItemQuestKit.SupporterEditionAppId);
				Assert.True(DLCOwnership.OwnsContent(DLCOwnership.DLCType.SupporterEdition));
				(_, raised) = BuildInitializer();
				TestHost.Step();
				Assert.Equal(new[] { "owned" }, raised);
				// Toggling the menu off and on makes it refresh with ownership.
				m.menu.gameObject.SetActive(false);
				m.menu.gameObject.SetActive(true);
				Assert.Equal("Title", m.title.text);
				Assert.False(m.missing.enabled);
				Assert.True(TestHost.Get<Button>(m.big, "button").interactable);
				Assert.StartsWith("1/1", m.progress.text);
				// Once the content is owned, the popup shows a thank-you title instead of the
				// store offer.
				Assert.Equal("Благодарим за поддержку Барбекю Мечты!", Popup(panels).CurrentRequest.Title);
			}
			finally
			{
				SteamManager.StopStandIn();
				// Clears the flag set at the start so the meta save returns to its earlier state.
				MetaSaveFile.Current.SetCollectableFound("hgd_default_value", false);
			}
		}
	}
}
