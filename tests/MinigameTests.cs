/*
 * Runs end-to-end checks of the crane slide puzzle, a crosshair-aimed world minigame, the vending
 * overlay, the play-time timer and the corrupt capsule texts, each by stepping the engine through
 * TestHost and EngineHost and asserting on game state. MinigameKit holds the shared steps:
 * building the crane with its events, clearing the puzzle's save entries, and feeding stick or
 * button input for a bounded number of frames. Each test sets up objects, drives input or calls,
 * steps frames, then checks save entries, overlay state, restrictions and the recorded exceptions.
 * Tests that change the save, inventory, time scale or input undo it in finally blocks so later
 * tests do not inherit it.
 */
using System;
using System.Linq;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Direction = ObraNex.ENA4.UI.WitchQuestPuzzleOverlay.Direction;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	internal static class MinigameKit
	{
		/// <summary>The crane the puzzle belongs to, as the scene holds it.</summary>
		public static WitchQuestPuzzleInteractable Crane(UnityEvent onClose = null, UnityEvent onSolve = null)
		{
			// Any event not passed in gets a fresh UnityEvent, so every event field the crane
			// reads is set, as the editor would leave it.
			return TestHost.Build<WitchQuestPuzzleInteractable>("Crane", ("OverlayCloseEvent", onClose ?? new UnityEvent()),
				("PuzzleSolveEvent", onSolve ?? new UnityEvent()), ("OverlayOpenEvent", new UnityEvent()), ("OnPuzzleSolved", new UnityEvent()),
				("OnPuzzleNotSolved", new UnityEvent()), ("onTrigger", new UnityEvent()));
		}

		/// <summary>Removes what the crane and its puzzle keep in the save.</summary>
		public static void ForgetPuzzle()
		{
			// Clears the solved flag, the reset flag and the dialogue flag; the puzzle tests call
			// this both before and after running so no run sees another's puzzle state.
			SaveFile.CurrentSave.RemoveEntry(DataType.Generic, WitchQuestPuzzleInteractable.WitchQuestPuzzleKey);
			SaveFile.CurrentSave.RemoveEntry(DataType.Generic, "witchQuest_puzzleEverReset");
			SaveFile.CurrentSave.RemoveEntry(DataType.Dialogue, "$witchSpoken");
		}

		/// <summary>Pushes the move stick one frame, lets go and waits for the puzzle to take input again.</summary>
		public static Vector2Int Slide(WitchQuestPuzzleOverlay puzzle, Direction direction)
		{
			Rewired.Player player = TestHost.Input;
			// Up, Down and Left map to their unit vectors; any other value, None included, falls
			// through to right.
			Vector2 stick = direction == Direction.Up ? Vector2.up : direction == Direction.Down ? Vector2.down : direction == Direction.Left ? Vector2.left : Vector2.right;
			player.SetAxis(RewiredConsts.ActionID.MoveH, stick.x);
			player.SetAxis(RewiredConsts.ActionID.MoveV, stick.y);
			// The stick is held for exactly one frame and then centred, so each call sends one
			// move.
			TestHost.Step();
			player.SetAxis(RewiredConsts.ActionID.MoveH, 0f);
			player.SetAxis(RewiredConsts.ActionID.MoveV, 0f);
			// Fails the test if the puzzle is still moving after 300 steps; only then is the
			// position read, so it is where the slide stopped.
			Assert.True(EngineHost.StepUntil(() => !TestHost.Get<bool>(puzzle, "isBusy"), 300));
			return TestHost.Get<Vector2Int>(puzzle, "currentPosition");
		}

		/// <summary>
		/// Holds a button until the condition holds (at most 120 steps, else the test fails), then
		/// releases it and steps once so the release is seen.
		/// </summary>
		public static void Hold(int action, Func<bool> until)
		{
			TestHost.Input.SetButton(action, true);
			Assert.True(EngineHost.StepUntil(until, 120));
			TestHost.Input.SetButton(action, false);
			TestHost.Step();
		}
	}

	public class J38_Minigames
	{
		[Fact]
		public void J38_Minigames_CraneDialogueOpensThePuzzleAndASolveSavesOnce()
		{
			OverlayManager overlays = TestHost.SpawnOverlays();
			MinigameKit.ForgetPuzzle();
			// The flag is set after ForgetPuzzle cleared it, so the crane's dialogue runs with it
			// set.
			SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$witchSpoken", true);
			int closes = 0, solves = 0;
			WitchQuestPuzzleInteractable crane = MinigameKit.Crane(TestHost.Event(() => closes++), TestHost.Event(() => solves++));
			// Lets the new crane run a frame before it is triggered.
			TestHost.Step();
			// Started here and stopped in finally, so the achievement check below can read an
			// unlock.
			SteamManager.StartStandIn();
			try
			{
				// The crane asks; read to its end, the ask node's <<invoke UseCrane>> opens the puzzle overlay.
				crane.TriggerBehavior();
				Assert.True(HUDDialogue.IsRunning);
				TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);
				WitchQuestPuzzleOverlay puzzle = Assert.IsType<WitchQuestPuzzleOverlay>(overlays.ActiveInterface);
				Assert.Equal("witch_quest_puzzle", puzzle.Key);
				TestHost.Step(110);

				// Nine moves from the start cell; the assertion below expects them to end on (4,
				// 5).
				Direction[] solution = { Direction.Left, Direction.Down, Direction.Right, Direction.Down, Direction.Right, Direction.Up, Direction.Left, Direction.Down, Direction.Right };
				Vector2Int position = default;
				foreach (Direction direction in solution)
				{
					position = MinigameKit.Slide(puzzle, direction);
				}
				// A few more frames for the solve to save and close the overlay before the checks.
				TestHost.Step(10);

				Assert.Equal(new Vector2Int(4, 5), position);
				Assert.True(SaveFile.CurrentSave.GetValue(DataType.Generic, WitchQuestPuzzleInteractable.WitchQuestPuzzleKey, false));
				Assert.True(Achievements.GetIsUnlocked("ACH_USB_CRANE_EXPERT"));
				Assert.False(puzzle.IsOpen);
				Assert.Null(overlays.ActiveInterface);
				// Each event is expected exactly once: a second solve or close call would show up
				// here.
				Assert.Equal(1, solves);
				Assert.Equal(1, closes);
				Assert.Empty(EngineHost.Exceptions);
			}
			finally
			{
				SteamManager.StopStandIn();
				MinigameKit.ForgetPuzzle();
			}
		}

		[Fact]
		public void J38_SlidePuzzle_RefusesBlockedAndSameAxisMovesAndResetsOffTheBoard()
		{
			OverlayManager overlays = TestHost.SpawnOverlays();
			MinigameKit.ForgetPuzzle();
			MinigameKit.Crane();
			try
			{
				// Opens the puzzle by its key directly, without the crane's dialogue.
				overlays.SetActiveInterface("witch_quest_puzzle");
				WitchQuestPuzzleOverlay puzzle = (WitchQuestPuzzleOverlay)overlays.ActiveInterface;
				WitchQuestPuzzleAudio audio = puzzle.GetComponent<WitchQuestPuzzleAudio>();
				Animator guide = puzzle.GetComponentInChildren<WitchQuestControlGuide>().GetComponent<Animator>();
				TestHost.Step(110);

				// From the start cell (7, 12), seen again after the reset below, a move keeps
				// going until something stops it: Down ends on (7, 11), Left crosses four cells to
				// (3, 11), Down crosses nine to (3, 2).
				Assert.Equal(new Vector2Int(7, 11), MinigameKit.Slide(puzzle, Direction.Down));
				Assert.Equal(new Vector2Int(3, 11), MinigameKit.Slide(puzzle, Direction.Left));
				Assert.Equal(new Vector2Int(3, 2), MinigameKit.Slide(puzzle, Direction.Down));
				// After a slide down, the same axis is refused.
				Assert.False(puzzle.GetDirectionValid(Direction.Up));
				Assert.Equal(new Vector2Int(3, 2), MinigameKit.Slide(puzzle, Direction.Up));

				// The ship obstacle right of (3, 2) blocks the move: no step, and the move still stops.
				Assert.Equal(new Vector2Int(3, 2), MinigameKit.Slide(puzzle, Direction.Right));
				// A blocked move must leave no travel sound playing and the control guide idle,
				// with Direction.None.
				Assert.False(TestHost.Get<EventInstance>(audio, "travelEventInstance").isValid());
				Assert.False(guide.GetBool("Is Inputting"));
				Assert.Equal((int)Direction.None, guide.GetInteger("Direction"));

				// Sliding off the board puts the player back at the start and marks the save as reset.
				Assert.Equal(new Vector2Int(7, 12), MinigameKit.Slide(puzzle, Direction.Left));
				Assert.True(SaveFile.CurrentSave.GetValue(DataType.Generic, "witchQuest_puzzleEverReset", false));
				Assert.False(SaveFile.CurrentSave.GetValue(DataType.Generic, WitchQuestPuzzleInteractable.WitchQuestPuzzleKey, false));
			}
			finally
			{
				// Closing gives back the letterbox the puzzle asked for.
				overlays.SetActiveInterface((OverlayInterface)null);
				MinigameKit.ForgetPuzzle();
			}
		}

		/// <summary>A minigame aimed with the crosshair, won by aiming at the right of the screen.</summary>
		private class AimMinigame : WorldPerspectiveMinigame
		{
			/// <summary>
			/// Exposes the protected crosshair so the test can check it exists during play and is
			/// destroyed afterwards.
			/// </summary>
			public MinigameCrosshair Crosshair => crosshair;

			protected override void OnGameStart()
			{
				base.OnGameStart();
				// The crosshair is added after the base start so it exists once the game is
				// playing.
				AddCrosshair();
			}

			protected override void UpdateGame()
			{
				base.UpdateGame();
				// Checks the win condition every frame, so the game ends as soon as
				// DetermineSuccessState turns true.
				EvaluateCompleteState();
			}

			/// <summary>
			/// True only while a crosshair exists and sits more than 0.5 right of centre; a
			/// destroyed crosshair converts to false.
			/// </summary>
			public override bool DetermineSuccessState() => crosshair && crosshair.DistanceFromCenter.x > 0.5f;
		}

		[Fact]
		public void J38_Minigame_HoldsItsRestrictionFromStartToTerminate()
		{
			TestHost.Start();
			CinemachineVirtualCamera virtualCamera = TestHost.Add<CinemachineVirtualCamera>("Minigame Camera");
			WorldMinigameIntroProperties intro = ScriptableObject.CreateInstance<WorldMinigameIntroProperties>();
			// The test expects this value to reach the intro animator's "Type" integer unchanged.
			intro.animationType = 2;
			int wins = 0, ends = 0, terminates = 0;
			AimMinigame game = TestHost.Build<AimMinigame>("Minigame", ("virtualCamera", virtualCamera),
				("aimMode", 3), ("screenIntroProperties", intro), ("onInitialize", new UnityEvent()), ("onStart", new UnityEvent()),
				("onWin", TestHost.Event(() => wins++)), ("onEnd", TestHost.Event(() => ends++)), ("onTerminate", TestHost.Event(() => terminates++)));
			TestHost.Step();
			Assert.True(GameContext.CanControlPlayer);

			game.Interact();
			Assert.Same(game, WorldPerspectiveMinigame.CurrentMinigame);
			Assert.False(GameContext.CanControlPlayer);
			Assert.False(GameContext.CanUseEquipment);
			// The minigame camera is expected at priority 100 while running and -100 after the
			// game ends.
			Assert.Equal(100, virtualCamera.Priority);
			Animator introAnimator = Object.FindObjectOfType<WorldMinigameIntroScreenEffect>().GetComponent<Animator>();
			Assert.Equal(2, introAnimator.GetInteger("Type"));

			Assert.True(EngineHost.StepUntil(() => game.State == WorldPerspectiveMinigame.GameState.Playing, 200));
			MinigameCrosshair crosshair = game.Crosshair;
			Assert.NotNull(crosshair);
			// Thirty more frames show the restriction still holds during play, not only at the
			// start.
			TestHost.Step(30);
			Assert.False(GameContext.CanControlPlayer);

			// Aiming right with the stick carries the crosshair past the win line.
			Rewired.Player player = TestHost.Input;
			// Reset in finally, so a failed wait does not leave the look stick held for later
			// tests.
			player.SetAxis(RewiredConsts.ActionID.LookH, 1f);
			try
			{
				Assert.True(EngineHost.StepUntil(() => game.State == WorldPerspectiveMinigame.GameState.Inactive, 300));
			}
			finally
			{
				player.SetAxis(RewiredConsts.ActionID.LookH, 0f);
			}
			TestHost.Step();

			Assert.True(game.DidWinGame);
			Assert.Equal((1, 1, 1), (wins, ends, terminates));
			// Unity's overloaded == reports a destroyed object as null, which Assert.Null,
			// comparing references, would not.
			Assert.True(crosshair == null);
			Assert.Null(WorldPerspectiveMinigame.CurrentMinigame);
			Assert.Equal(-100, virtualCamera.Priority);
			Assert.True(GameContext.CanControlPlayer);
			Assert.True(GameContext.CanUseEquipment);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void J38_Vending_HoldingACapsuleBuysItAndSetsItsDialogueFlag()
		{
			TestHost.Start();
			// Removed first so the purchase flag checked below can only come from this run.
			SaveFile.CurrentSave.RemoveEntry(DataType.DialogueLocal, "$local_US_VM_BuyMayo");
			// Three chocolates are what the currency text is expected to show as "¢3".
			Inventory.GrantItem("item_chocolates", 3);
			try
			{
				new GameObject("Event System").AddComponent<EventSystem>();
				Transform manager = TestHost.Add<OverlayManager>("Location Overlays").transform;
				GameObject vending = new GameObject("us_bright_vending");
				// The object is switched off before its components are added, so Unity runs none
				// of their Awake or OnEnable until every field below is set.
				vending.SetActive(false);
				vending.transform.SetParent(manager);
				USBrightVendingOverlay overlay = vending.AddComponent<USBrightVendingOverlay>();
				// Builds a switched-off capsule under the vending object, sets its fields, wires
				// its submit to the given purchase method and switches it on.
				USBrightVendingCapsule Capsule(string name, UnityAction submit)
				{
					UnityEvent onSubmit = new UnityEvent();
					onSubmit.AddListener(submit);
					return TestHost.Off<USBrightVendingCapsule>(name, vending.transform).Set(("onSubmit", onSubmit),
						("submitImage", new GameObject("Fill").AddComponent<Image>()), ("maxAnimationScale", Vector3.one * 1.1f),
						("previewPanelRectTransform", new GameObject("Panel").AddComponent<RectTransform>()),
						("capsulePressEventEmitter", new GameObject("Press").AddComponent<StudioEventEmitter>())).On();
				}
				USBrightVendingCapsule mayo = Capsule("Mayo", overlay.PurchaseMayo);
				USBrightVendingCapsule cursed = Capsule("Cursed", overlay.PurchaseCursedItem);
				GameObject cancelGuide = new GameObject("Cancel Guide");
				cancelGuide.transform.SetParent(vending.transform);
				// The overlay's private fields are set by reflection while the object is still
				// off.
				TestHost.Set(overlay, "animators", new[] { vending.AddComponent<Animator>() });
				TestHost.Set(overlay, "capsules", new[] { mayo, cursed });
				TestHost.Set(overlay, "primaryCapsule", mayo);
				TestHost.Set(overlay, "vendingPointer", TestHost.Off<USBrightVendingPointer>("Pointer", vending.transform).On());
				TestHost.Set(overlay, "cancelInputGuide", cancelGuide);
				GameObject currency = new GameObject("Currency");
				currency.AddComponent<TextMeshProUGUI>();
				currency.transform.SetParent(vending.transform);
				currency.AddComponent<USBrightVendingCurrencyText>();

				manager.GetComponent<OverlayManager>().SetActiveInterface("us_bright_vending");
				Assert.True(overlay.IsOpen);
				// The cancel guide is expected off while the overlay is open and back on once it
				// closes.
				Assert.False(cancelGuide.activeSelf);
				Assert.Equal("¢3", currency.GetComponent<TMP_Text>().text);
				// The pointer's intro spins, then unlocks the capsules and selects the primary one.
				TestHost.Step();
				// One frame in, the pointer intro still holds the capsules locked.
				Assert.False(mayo.GetComponent<Selectable>().interactable);
				Assert.True(EngineHost.StepUntil(() => EventSystem.current.currentSelectedGameObject == mayo.gameObject, 120));
				Assert.True(cursed.GetComponent<Selectable>().interactable);

				// Confirm is held until the overlay closes; only the selected mayo capsule buys,
				// so only its flag is set.
				MinigameKit.Hold(AL.Confirm, () => !overlay.IsOpen);
				Assert.True(SaveFile.CurrentSave.GetValue(DataType.DialogueLocal, "$local_US_VM_BuyMayo", false));
				Assert.False(SaveFile.CurrentSave.GetValue(DataType.DialogueLocal, "$local_US_VM_BuyCursedObject", false));
				Assert.True(cancelGuide.activeSelf);
				Assert.Empty(EngineHost.Exceptions);
			}
			finally
			{
				// Puts back the flag and the inventory the test changed, even if an assertion
				// failed.
				SaveFile.CurrentSave.RemoveEntry(DataType.DialogueLocal, "$local_US_VM_BuyMayo");
				Inventory.PurgeItem("item_chocolates");
			}
		}
	}

	public class J39_GameTimerAndTextEffects
	{
		/// <summary>
		/// Reads one timer category from the current save in seconds.
		/// </summary>
		private static double Elapsed(SaveDataPlayerTimer.Category category) => SaveFile.CurrentSave.Timer.GetTimeElapsed(category);

		[Fact]
		public void J39_GameTimerAndTextEffects_PlayTimeIsSavedAndTextsAreShown()
		{
			TestHost.Start();
			// The boot made the timer, and it outlives scene loads.
			Assert.Single(Object.FindObjectsOfType<GameTimer>());
			double before = Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
			TestHost.Step(120);
			double played = Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
			// The assertion expects 120 steps to add 2 s of play time, so each step counts as 1/60
			// s here.
			Assert.Equal(before + 2, played, 3);
			Assert.Equal((float)played, GameTimer.GetTotalGameTime(), 3);

			SaveFile.WriteSave();
			// Writing and then peeking the current slot checks that the elapsed time survives the
			// save file round trip.
			Assert.Equal(played, SaveFile.PeekSave(MetaSaveFile.Current.SaveIndex).Timer.GetTimeElapsed(SaveDataPlayerTimer.Category.ИгровоеВремя), 3);
			GameObject lastSave = new GameObject("Last Save");
			lastSave.AddComponent<TextMeshProUGUI>();
			lastSave.AddComponent<LastSaveTimeText>();
			Assert.Equal("Последнее сохранение:\nМеньше минуты назад", lastSave.GetComponent<TMP_Text>().text);
			// The later assertion expects ten steps of 18 s each, 180 s, to read as three minutes.
			TestHost.Step(10, 18f);
			// The off-on toggle enables the component again before the text is checked.
			lastSave.SetActive(false);
			lastSave.SetActive(true);
			Assert.Equal("Последнее сохранение:\n3 минуты назад", lastSave.GetComponent<TMP_Text>().text);

			// A corrupt capsule fills its texts with garbage and keeps rolling new garbage.
			TMP_Text Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();
			TMP_Text itemName = Text("Name"), cost = Text("Cost"), description = Text("Description");
			// The texts are checked without a step, so the capsule fills them as soon as it is
			// built.
			TestHost.Build<USBrightVendingCorruptCapsule>("Corrupt Capsule", ("itemNameTextMesh", itemName), ("itemCostTextMesh", cost), ("itemDescriptionTextMesh", description));
			// Name: eight characters from a fixed set; cost: "¢" and four digits 2 to 9;
			// description: twelve such characters, a fixed line, twelve more.
			Assert.Matches("^[ɜɞɢɣɥə]{8}$", itemName.text);
			Assert.Matches("^¢[2-9]{4}$", cost.text);
			Assert.Matches("^[ɜɞɢɣɥə]{12}\nНЕ ДЛЯ ЕНЫ\n[ɜɞɢɣɥə]{12}$", description.text);
			string first = itemName.text + cost.text + description.text;
			// One second later at least one of the three texts must differ.
			TestHost.Step(60);
			Assert.NotEqual(first, itemName.text + cost.text + description.text);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void J39_GameTimer_CountsEachCategoryAndNothingInTheMainMenu()
		{
			TestHost.Start();
			double game = Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
			double real = Elapsed(SaveDataPlayerTimer.Category.РеальноеВремя);
			double physics = Elapsed(SaveDataPlayerTimer.Category.Симуляция);
			// At half speed for 60 steps, game and simulation time each gain 0.5 s while real time
			// gains the full 1 s.
			TimeManager.SetScalar(0.5f);
			try
			{
				TestHost.Step(60);
			}
			finally
			{
				// Restored in finally, so a failing step cannot leave the whole run at half speed.
				TimeManager.SetScalar(1f);
			}
			Assert.Equal(game + 0.5, Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя), 3);
			Assert.Equal(real + 1, Elapsed(SaveDataPlayerTimer.Category.РеальноеВремя), 3);
			Assert.Equal(physics + 0.5, Elapsed(SaveDataPlayerTimer.Category.Симуляция), 3);

			MainMenu menu = TestHost.Add<MainMenu>();
			game = Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
			TestHost.Step(30);
			// Thirty steps with a main menu present add no game time.
			Assert.Equal(game, Elapsed(SaveDataPlayerTimer.Category.ИгровоеВремя));
			Object.DestroyImmediate(menu.gameObject);
			// Destroying the menu must clear the in-menu state, or later tests would stop counting
			// game time.
			Assert.False(MainMenu.InMainMenu);
		}
	}
}
