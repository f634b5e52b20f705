/*
 * Drives the preference system, the options menu and the control remapper end to end inside a test
 * host scene. OptionsScreen builds the scene objects these components expect. It creates an
 * inactive menu, fills its serialized fields by name through TestHost.Set, and adds widgets or a
 * template-built control mapper under it. Tests then activate the menu so its components start
 * with everything wired. Input is simulated by handing polling info to the input mapper. Results
 * are read back from Preferences.Current, FMOD buses, the Rewired keyboard map and the decrypted
 * preferences file.
 */
using System;
using System.IO;
using System.Linq;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using Newtonsoft.Json.Linq;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using Rewired;
using RewiredConsts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Player = Rewired.Player;
using Target = ObraNex.ENA4.UserInputMapPreferences.ElementTargetType;

namespace Game.Tests
{
	/// <summary>
	/// Shared builders and probes. Menu and Mapper reset preferences on entry, and several tests
	/// also reset at their end, so a test does not inherit values an earlier one changed.
	/// </summary>
	internal static class OptionsScreen
	{
		/// <summary>
		/// Tests write straight to this file to plant corrupt or out-of-range data, and read it raw
		/// to check that field names don't appear in plain text.
		/// </summary>
		public static string PreferencesPath => Path.Combine(TestHost.DataPath, "preferences");

		/// <summary>A fresh scene and default preferences, and an inactive options menu (emitter, preview, tabs, reset tab) to activate once its widgets are in.</summary>
		public static OptionsMenu Menu()
		{
			// The host starts first so the scene exists before anything is added; the reset gives
			// every test default preferences.
			TestHost.Start();
			Preferences.ResetToDefaults();
			// The preview test selects widgets through EventSystem.current, and the slider test
			// builds AxisEventData from it, so one must exist.
			TestHost.Add<EventSystem>();
			GameObject root = new GameObject("Options");
			// The root stays inactive while components are added and fields are set, so nothing on
			// it is enabled until a test calls SetActive(true).
			root.SetActive(false);
			root.AddComponent<Canvas>();
			OptionsMenu menu = root.AddComponent<OptionsMenu>();
			// Set writes a serialized field by its name, so these strings must match the
			// component's field names exactly.
			TestHost.Set(menu, "uiActionEmitter", root.AddComponent<ActionEmitter>());
			TestHost.Set(menu, "previewSettingTextMesh", TestHost.Child<TextMeshProUGUI>(menu, "Preview"));
			OptionsTabGroup tabs = root.AddComponent<OptionsTabGroup>();
			TestHost.Set(tabs, "optionsMenu", menu);
			TestHost.Child<Tab>(menu, "Gameplay");
			TestHost.Child<Tab>(menu, "Audio");
			// Later found through GetComponentInChildren, so the menu should hold only one reset
			// tab.
			TestHost.Child<OptionsResetTab>(menu, "Reset");
			return menu;
		}

		/// <summary>
		/// The target string is both the child's name and the value stored in the widget's target
		/// field; tests pass names such as MusicVolume or FrameRateLimit.
		/// </summary>
		public static T Widget<T>(OptionsMenu menu, string target) where T : MonoBehaviour
		{
			GameObject widget = new GameObject(target);
			widget.transform.SetParent(menu.transform);
			// Slider widgets get a CustomSlider with its text field before the SliderSetting
			// itself is added, so the slider is already on the object when the setting arrives.
			if (typeof(T) == typeof(SliderSetting))
			{
				TestHost.Set(widget.AddComponent<CustomSlider>(), "inputField", TestHost.Child<TMP_InputField>(menu, target + " Field"));
			}
			T setting = widget.AddComponent<T>();
			TestHost.Set(setting, "target", target);
			return setting;
		}

		/// <summary>
		/// Returns null when no confirmation window exists, which the full reset test checks after
		/// cancelling.
		/// </summary>
		public static ENAConfirmationWindow Window() => Object.FindObjectOfType<ENAConfirmationWindow>();

		/// <summary>
		/// Invokes the button's onClick listeners directly, with no pointer event or selection
		/// involved.
		/// </summary>
		public static void Press(Component window, string button) => TestHost.Get<Button>(window, button).onClick.Invoke();

		public static float Bus(string path)
		{
			// Reads the bus's current volume so tests can check that a preference reached the
			// audio mixer, not just the data.
			FMODUnity.RuntimeManager.GetBus(path).getVolume(out float volume);
			return volume;
		}

		/// <summary>
		/// The stored music preference, read apart from the bus volume that is applied from it.
		/// </summary>
		public static float Music => Preferences.Current.audio.GetPrefValue(AudioPreferences.PrefCategory.Music);

		public static PreferencesData OnDisk()
		{
			// Opens the saved file with the same name and encryptor the game uses; the assertion
			// fails the test if it can't be read.
			Assert.True(new GameFile<PreferencesData>("preferences", Encryption.DefaultEncryptor).PeekFile(out PreferencesData data));
			return data;
		}

		/// <summary>An active options menu holding the control mapper, its rows built from a template as the scene holds them.</summary>
		public static ControlMapper Mapper(out OptionsMenu menu)
		{
			// The menu is activated first, so the mapper joins an already running options menu.
			menu = Menu();
			menu.gameObject.SetActive(true);
			GameObject templates = new GameObject("Templates");
			// The templates object stays inactive, so the row and header templates are only copied
			// and never run or shown themselves.
			templates.SetActive(false);
			OptionsSettingData row = TestHost.Child<OptionsSettingData>(templates.transform, "Row");
			TestHost.Set(row, "labelTextMesh", TestHost.Child<TextMeshProUGUI>(row, "Label"));
			ControlMapperButton button = row.gameObject.AddComponent<ControlMapperButton>();
			// The field names come out as gamepadButton, mouseOutput, keyboardOutput and so on;
			// J12 reads keyboardOutput back by the same name.
			foreach (string device in new[] { "gamepad", "mouse", "keyboard" })
			{
				TestHost.Set(button, device + "Button", TestHost.Child<Button>(row, device));
				TestHost.Set(button, device + "Output", TestHost.Child<Image>(row, device + " Glyph"));
			}
			TestHost.Set(button, "removeOverrideButton", TestHost.Child<Button>(row, "Remove"));
			OptionsSettingData header = TestHost.Child<OptionsSettingData>(templates.transform, "Header");
			TestHost.Set(header, "labelTextMesh", TestHost.Child<TextMeshProUGUI>(header, "Label"));

			GameObject root = new GameObject("Control Mapper");
			// As in Menu, the mapper stays inactive until every field below is set. It is switched
			// on only at the end of this method.
			root.SetActive(false);
			root.transform.SetParent(menu.transform);
			ControlMapper mapper = root.AddComponent<ControlMapper>();
			// The metadata holds a single entry, giving Jump its display name.
			ControlMapperActionMetadata metadata = ScriptableObject.CreateInstance<ControlMapperActionMetadata>();
			metadata.Data.Add(new ControlMapperActionMetadata.ActionData(ActionID.Jump, "Jump"));
			TestHost.Set(mapper, "optionsMenu", menu);
			TestHost.Set(mapper, "actionMetadata", metadata);
			TestHost.Set(mapper, "remapButtonsParent", TestHost.Child<RectTransform>(mapper, "Rows"));
			TestHost.Set(mapper, "remapButtonTemplate", row.gameObject);
			TestHost.Set(mapper, "remapLabelTemplate", header.gameObject);
			// The overlay is expected to show only while the mapper listens for a key.
			TestHost.Set(mapper, "overlayObject", new GameObject("Overlay"));
			TestHost.Set(mapper, "headerText", TestHost.Child<TextMeshProUGUI>(mapper, "Header"));
			TestHost.Set(mapper, "actionNameText", TestHost.Child<TextMeshProUGUI>(mapper, "Action"));
			TestHost.Set(mapper, "timerFillImage", TestHost.Child<Image>(mapper, "Timer"));
			root.SetActive(true);
			return mapper;
		}

		public static ControlMapperButton Row(ControlMapper mapper, int actionId, Target target)
		{
			// Single throws when no row or more than one row matches, so every action and target
			// pair used in tests must have exactly one row.
			return mapper.GetComponentsInChildren<ControlMapperButton>()
				.Single(row => TestHost.Get<InputAction>(row, "inputAction").id == actionId && TestHost.Get<Target>(row, "targetType") == target);
		}

		/// <summary>The player presses a key while a mapper listens.</summary>
		public static bool Key(KeyCode key) => InputMapper.StandInCapture(new ControllerPollingInfo
		{
			success = true, controllerType = ControllerType.Keyboard, elementType = ControllerElementType.Button, elementIdentifierId = (int)key, keyboardKey = key
		});

		/// <summary>The player clicks the row's keyboard button, then presses a key.</summary>
		public static bool Remap(ControlMapperButton row, KeyCode key)
		{
			// Fifteen frames pass first, the same wait J12 takes before its first listen. The
			// return value says whether the key was accepted.
			TestHost.Step(15);
			row.StartKeyboardOverride();
			return Key(key);
		}

		public static ActionElementMap[] KeyboardBindings(int actionId)
		{
			Player player = ReInput.players.GetPlayer(0);
			// Keyboard map in the Default category, layout 0. An empty result means the action has
			// no keyboard binding at all.
			return player.controllers.maps.GetMap(player.controllers.Keyboard, Category.Default, 0).ElementMapsWithAction(actionId).ToArray();
		}

		/// <summary>
		/// Read afresh on each access, so it follows ResetToDefaults or an inputMap that has been
		/// replaced.
		/// </summary>
		public static UserInputMapPreferences.OverrideSet KeyboardSet => Preferences.Current.inputMap.GetSet(ControllerType.Keyboard);
	}

	public class J10_PreferencesTests
	{
		[Fact]
		public void J10_Preferences()
		{
			// The loader must be in the scene, since the video and audio categories are applied
			// through it.
			TestHost.Start();
			Assert.NotNull(Object.FindObjectOfType<ExpensivePreferencesLoader>());
			Preferences.ResetToDefaults();
			Camera camera = TestHost.Add<CameraPlayerFieldOfView>().GetComponent<Camera>();
			TMP_Text label = TestHost.Add<TextMeshProUGUI>();
			label.gameObject.AddComponent<TextMeshFontController>();

			PreferencesData preferences = Preferences.Current;
			preferences.player.fieldOfView.Value = 90;
			preferences.video.SetUseNativeResolution(false);
			preferences.video.SetResolution(1280, 720);
			preferences.video.SetUseFullscreen(false);
			preferences.video.FrameRateLimit.Value = 60;
			preferences.audio.SetPrefValue(AudioPreferences.PrefCategory.Music, 0.3f);
			// The bus is forced to 1 first. Reading 0.3 later then proves the music preference was
			// applied, not left over.
			FMODUnity.RuntimeManager.GetBus("bus:/Music").setVolume(1f);
			preferences.accessibility.accessibilityFont = AccessibilityFontFamily.Sans;
			preferences.input.hardwarePreference = LMirman.RewiredGlyphs.HardwarePreference.Gamepad;
			// Saving is followed by 25 frames so the loader has time to apply the expensive
			// categories.
			Preferences.WriteToDisk();
			TestHost.Step(25);

			// Cheap categories apply at once, the expensive ones through the loader a few frames on.
			Assert.Equal(90f, camera.fieldOfView);
			Assert.NotNull(label.font);
			Assert.Same(AccessibilityPreferences.SansFont, label.font);
			Assert.Equal(LMirman.RewiredGlyphs.HardwarePreference.Gamepad, LMirman.RewiredGlyphs.InputGlyphs.HardwarePreference);
			// Width 1280 comes from the chosen 1280x720 resolution; native resolution is off, so
			// that choice is used.
			Assert.Equal(1280, Screen.width);
			Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(0.3f, OptionsScreen.Bus("bus:/Music"));
			// The UI bus was never touched and stays at its default of 0.8.
			Assert.Equal(0.8f, OptionsScreen.Bus("bus:/UI"));

			// The file is encrypted; loading it replaces what was changed since.
			Assert.DoesNotContain("fieldOfView", File.ReadAllText(OptionsScreen.PreferencesPath));
			// The in-memory value changes after saving. Loading then brings back the saved 90, and
			// the camera follows it.
			preferences.player.fieldOfView.Value = 60;
			Preferences.LoadFromDisk();
			Assert.Equal(90f, Preferences.Current.player.fieldOfView.Value);
			Assert.Equal(90f, camera.fieldOfView);

			// With mute in background on, losing focus mutes the audio; regaining it restores it.
			float Muted()
			{
				// The FMOD global parameter reads 1 while muted and 0 while audible.
				FMODUnity.RuntimeManager.StudioSystem.getParameterByName("parameter:/Application_MuteOutOfFocus", out float muted);
				return muted;
			}
			Preferences.Current.audio.SetMuteInBackgroundPreference(true);
			EngineHost.SetFocus(false);
			Assert.Equal(1f, Muted());
			EngineHost.SetFocus(true);
			Assert.Equal(0f, Muted());

			// Bad data resets to defaults and writes them.
			File.WriteAllText(OptionsScreen.PreferencesPath, "not preferences");
			Preferences.LoadFromDisk();
			// 75 is the default field of view, so the value here shows that defaults replaced the
			// unreadable file, on disk too.
			Assert.Equal(75f, Preferences.Current.player.fieldOfView.Value);
			Assert.Equal(75f, OptionsScreen.OnDisk().player.fieldOfView.Value);
			TestHost.Step(25);
			// After the loader runs, the width returns to the default of 1920.
			Assert.Equal(1920, Screen.width);
		}
	}

	public class J11_OptionsScreenTests
	{
		[Fact]
		public void J11_OptionsScreen()
		{
			OptionsMenu menu = OptionsScreen.Menu();
			SliderSetting music = OptionsScreen.Widget<SliderSetting>(menu, "MusicVolume");
			// The row's settingName is what the preview shows when the slider is selected.
			OptionsSettingData musicData = TestHost.Child<OptionsSettingData>(menu, "Music Row");
			TestHost.Set(musicData, "optionsMenu", menu);
			TestHost.Set(musicData, "settingName", "Music");
			// The forwarder ties the slider's selection to the Music row. The crosshair toggle
			// gets none, which is why its selection clears the preview.
			TestHost.Set(music.gameObject.AddComponent<OptionsDataSelectForwarder>(), "settingData", musicData);
			ToggleSetting crosshair = OptionsScreen.Widget<ToggleSetting>(menu, "Crosshair");
			DropdownSetting quality = OptionsScreen.Widget<DropdownSetting>(menu, "QualityLevel");
			TMP_Dropdown resolution = TestHost.Child<ResolutionDropdown>(menu, "Resolution").GetComponent<TMP_Dropdown>();
			menu.gameObject.SetActive(true);
			// One frame lets the freshly activated menu start before it is checked for pending
			// changes.
			TestHost.Step();
			ActionEmitter emitter = TestHost.Get<ActionEmitter>(menu, "uiActionEmitter");
			Assert.False(menu.HasPendingChanges);

			// Each widget writes its preference and marks the menu pending.
			music.GetComponent<CustomSlider>().value = 0.25f;
			// The slider writes the preference at once, without any save step.
			Assert.Equal(0.25f, OptionsScreen.Music);
			Assert.Contains("25", TestHost.Get<TMP_InputField>(music.GetComponent<CustomSlider>(), "inputField").text);
			Assert.True(menu.HasPendingChanges);
			// Emitter action 0 exists only while changes are pending and is invoked below as Save.
			Assert.NotNull(emitter.GetAction(0));
			crosshair.GetComponent<Toggle>().isOn = true;
			Assert.True(Preferences.Current.player.crosshair);
			quality.GetComponent<TMP_Dropdown>().value = 0;
			Assert.Equal(0, (int)Preferences.Current.video.QualityLevel);
			// The three options are the resolutions the test host reports, and index 2 picks
			// 1280x720.
			Assert.Equal(new[] { "1920x1080", "1600x900", "1280x720" }, resolution.options.Select(option => option.text));
			resolution.value = 2;
			Assert.Equal(new Vector2Int(1280, 720), Preferences.Current.video.Resolution);
			Assert.Equal(1280, Screen.width);

			// The preview follows focus through the forwarder, and clears when focus leaves.
			TMP_Text preview = TestHost.Get<TMP_Text>(menu, "previewSettingTextMesh");
			EventSystem.current.SetSelectedGameObject(music.gameObject);
			Assert.Contains("Music", preview.text);
			EventSystem.current.SetSelectedGameObject(crosshair.gameObject);
			Assert.Equal(string.Empty, preview.text);

			// Save writes the file and clears the pending mark.
			emitter.InvokeAction(0);
			Assert.False(menu.HasPendingChanges);
			Assert.Null(emitter.GetAction(0));
			PreferencesData saved = OptionsScreen.OnDisk();
			Assert.Equal(0.25f, saved.audio.GetPrefValue(AudioPreferences.PrefCategory.Music));
			Assert.True(saved.player.crosshair);
			Assert.Equal(new Vector2Int(1280, 720), saved.video.Resolution);
			Preferences.ResetToDefaults();
		}

		[Fact]
		public void Rule_ClampedValuesStayInBounds()
		{
			OptionsMenu menu = OptionsScreen.Menu();
			CustomSlider frameRate = OptionsScreen.Widget<SliderSetting>(menu, "FrameRateLimit").GetComponent<CustomSlider>();
			// RoundToInt makes the typed text parse as a whole number.
			TestHost.Set(frameRate, "inputFieldType", "RoundToInt");
			menu.gameObject.SetActive(true);

			// Typed past the top, the slider and preference stop at 360; a gamepad step is 5 fps.
			frameRate.InputFieldEndEdit("500");
			Assert.Equal(360, (int)Preferences.Current.video.FrameRateLimit);
			frameRate.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Left });
			Assert.Equal(355, (int)Preferences.Current.video.FrameRateLimit);

			// Set in code, or read from a file, a value outside its range is clamped.
			Preferences.Current.player.fieldOfView.Value = 200;
			// 200 clamps to the field of view maximum of 95.
			Assert.Equal(95f, Preferences.Current.player.fieldOfView.Value);
			// The JSON is built from the live preferences, so FrameRateLimit carries 355 into the
			// file. It is encrypted like a real save so that LoadFromDisk parses it.
			JObject json = JObject.FromObject(Preferences.Current);
			json["player"]["fieldOfView"] = 10;
			json["audio"]["music"] = -3;
			File.WriteAllBytes(OptionsScreen.PreferencesPath, Encryption.DefaultEncryptor.EncryptString(json.ToString()));
			Preferences.LoadFromDisk();
			// 10 clamps up to the minimum of 55 and music −3 clamps to 0, while the in-range 355
			// survives the reload unchanged.
			Assert.Equal(55f, Preferences.Current.player.fieldOfView.Value);
			Assert.Equal(0f, OptionsScreen.Music);
			Assert.Equal(355, (int)Preferences.Current.video.FrameRateLimit);
			Preferences.ResetToDefaults();
		}

		[Fact]
		public void Rule_RevertReloadsAndClosingWritesPending()
		{
			OptionsMenu menu = OptionsScreen.Menu();
			CustomSlider music = OptionsScreen.Widget<SliderSetting>(menu, "MusicVolume").GetComponent<CustomSlider>();
			Toggle crosshair = OptionsScreen.Widget<ToggleSetting>(menu, "Crosshair").GetComponent<Toggle>();
			menu.gameObject.SetActive(true);

			music.value = 0.5f;
			crosshair.isOn = true;
			// Emitter action 1 reverts changes. The menu reloads, so the preferences and the
			// widgets return to their defaults: music 0.8, crosshair off.
			TestHost.Get<ActionEmitter>(menu, "uiActionEmitter").InvokeAction(1);
			Assert.False(menu.HasPendingChanges);
			Assert.Equal(0.8f, OptionsScreen.Music);
			Assert.Equal(0.8f, music.value);
			Assert.False(Preferences.Current.player.crosshair);
			Assert.False(crosshair.isOn);

			// Leaving the screen with changes pending writes them.
			crosshair.isOn = true;
			// Nothing has been saved yet, so the file still holds the default.
			Assert.False(OptionsScreen.OnDisk().player.crosshair);
			// Deactivating the menu while changes are pending writes them to disk.
			menu.gameObject.SetActive(false);
			Assert.True(OptionsScreen.OnDisk().player.crosshair);
			Preferences.ResetToDefaults();
		}

		[Fact]
		public void Rule_TabResetTouchesOnlyItsCategory()
		{
			OptionsMenu menu = OptionsScreen.Menu();
			menu.gameObject.SetActive(true);
			Preferences.Current.audio.SetPrefValue(AudioPreferences.PrefCategory.Music, 0.2f);
			Preferences.Current.player.crosshair = true;
			Preferences.Current.video.QualityLevel.Value = 0;

			// The tab reset opens a confirmation window. Confirming at once does nothing; after 70
			// frames the same press resets music to 0.8.
			menu.ResetAudioTab();
			ENAConfirmationWindow window = OptionsScreen.Window();
			OptionsScreen.Press(window, "confirmButton");
			Assert.Equal(0.2f, OptionsScreen.Music);
			TestHost.Step(70);
			OptionsScreen.Press(window, "confirmButton");
			Assert.Equal(0.8f, OptionsScreen.Music);
			// The bus takes the reset value only after the loader's frames have passed.
			TestHost.Step(25);
			Assert.Equal(0.8f, OptionsScreen.Bus("bus:/Music"));
			// Gameplay and video values set above are untouched by the audio reset, and the reset
			// itself counts as a pending change.
			Assert.True(Preferences.Current.player.crosshair);
			Assert.Equal(0, (int)Preferences.Current.video.QualityLevel);
			Assert.True(menu.HasPendingChanges);

			menu.ResetGameplayTab();
			TestHost.Step(70);
			OptionsScreen.Press(OptionsScreen.Window(), "confirmButton");
			Assert.False(Preferences.Current.player.crosshair);
			// The gameplay reset clears the crosshair but leaves the video quality level at 0.
			Assert.Equal(0, (int)Preferences.Current.video.QualityLevel);
			Preferences.ResetToDefaults();
		}

		[Fact]
		public void Rule_FullAndHardResetOnlyAfterConfirming()
		{
			OptionsMenu menu = OptionsScreen.Menu();
			menu.gameObject.SetActive(true);
			OptionsResetTab reset = menu.GetComponentInChildren<OptionsResetTab>();
			OptionsTabGroup tabs = menu.GetComponent<OptionsTabGroup>();
			// Tab 1 is selected so the return to tab 0 after a full reset can be seen.
			tabs.SetActiveItem(1);
			Preferences.Current.player.crosshair = true;

			// Cancelled, nothing is reset; confirmed before its 3 s hold, nothing either.
			reset.RequestSettingsReset();
			OptionsScreen.Press(OptionsScreen.Window(), "cancelButton");
			// One frame lets the cancelled window close before it is checked for null.
			TestHost.Step();
			Assert.Null(OptionsScreen.Window());
			reset.RequestSettingsReset();
			OptionsScreen.Press(OptionsScreen.Window(), "confirmButton");
			Assert.True(Preferences.Current.player.crosshair);
			// The early confirm did nothing; after 190 frames the same press resets everything and
			// clears pending changes.
			TestHost.Step(190);
			OptionsScreen.Press(OptionsScreen.Window(), "confirmButton");
			Assert.False(Preferences.Current.player.crosshair);
			Assert.False(menu.HasPendingChanges);
			Assert.Equal(0, tabs.CurrentPanelIndex);

			// The hard reset holds 15 s, then wipes preferences and saves and quits.
			TestHost.Step();
			Preferences.Current.player.crosshair = true;
			MetaSaveFile.Current.SetColdOpenSeen();
			reset.RequestHardReset();
			OptionsScreen.Press(OptionsScreen.Window(), "cancelButton");
			TestHost.Step();
			reset.RequestHardReset();
			// Fourteen one-second steps fall short of the 15 s hold, so this confirm is ignored.
			// Two more steps pass the hold, and the next confirm resets.
			TestHost.Step(14, 1f);
			OptionsScreen.Press(OptionsScreen.Window(), "confirmButton");
			Assert.True(Preferences.Current.player.crosshair);
			TestHost.Step(2, 1f);
			OptionsScreen.Press(OptionsScreen.Window(), "confirmButton");
			Assert.False(Preferences.Current.player.crosshair);
			Assert.False(OptionsScreen.OnDisk().player.crosshair);
			// The hard reset also clears the meta save's cold open flag and stops the engine.
			Assert.False(MetaSaveFile.Current.HasClearedColdOpen);
			Assert.False(EngineHost.Running);
			// Running is restored so later tests find a running engine.
			EngineHost.Running = true;
		}
	}

	public class J12_ControlRemappingTests
	{
		[Fact]
		public void J12_ControlRemapping()
		{
			ControlMapper mapper = OptionsScreen.Mapper(out OptionsMenu menu);
			ControlMapperButton jump = OptionsScreen.Row(mapper, ActionID.Jump, Target.Button);
			GameObject overlay = TestHost.Get<GameObject>(mapper, "overlayObject");
			Player player = ReInput.players.GetPlayer(0);
			Image jumpGlyph = TestHost.Get<Image>(jump, "keyboardOutput");
			// With no override, the remove button is disabled and the keyboard glyph is hidden,
			// because Jump has no keyboard key by default.
			Assert.False(TestHost.Get<Button>(jump, "removeOverrideButton").interactable);
			Assert.False(jumpGlyph.enabled);

			// Listening: the overlay shows and the UI maps are off; Escape is refused.
			TestHost.Step(15);
			jump.StartKeyboardOverride();
			Assert.True(overlay.activeSelf);
			Assert.Contains("Клавиатуры", TestHost.Get<TMP_Text>(mapper, "headerText").text);
			// While listening, the keyboard UI map is off so keys pressed don't move through the
			// menu.
			Assert.False(player.controllers.maps.GetMap(player.controllers.Keyboard, Category.UI, 0).enabled);
			// Escape is refused and listening goes on, which is why the next key, J, is still
			// captured.
			Assert.False(OptionsScreen.Key(KeyCode.Escape));

			// The captured key becomes an override kept in preferences and bound in the map.
			Assert.True(OptionsScreen.Key(KeyCode.J));
			Assert.False(overlay.activeSelf);
			Assert.True(player.controllers.maps.GetMap(player.controllers.Keyboard, Category.UI, 0).enabled);
			Assert.True(OptionsScreen.KeyboardSet.HasOverride(ReInput.mapping.GetAction(ActionID.Jump), Target.Button));
			Assert.Equal(KeyCode.J, Assert.Single(OptionsScreen.KeyboardBindings(ActionID.Jump)).keyCode);
			Assert.True(TestHost.Get<Button>(jump, "removeOverrideButton").interactable);
			Assert.True(menu.HasPendingChanges);
			Assert.True(jumpGlyph.enabled);
			Assert.Equal("J", jumpGlyph.sprite.name);

			// A key another action holds, captured later, moves to the new action and its glyph.
			ControlMapperButton interact = OptionsScreen.Row(mapper, ActionID.Interact, Target.Button);
			OptionsScreen.Remap(interact, KeyCode.K);
			// Jump capturing K while Interact holds it moves K over: Jump is bound to K, Interact
			// loses its binding and its glyph is hidden.
			OptionsScreen.Remap(jump, KeyCode.K);
			Assert.Equal(KeyCode.K, Assert.Single(OptionsScreen.KeyboardBindings(ActionID.Jump)).keyCode);
			Assert.Empty(OptionsScreen.KeyboardBindings(ActionID.Interact));
			Assert.Equal("K", jumpGlyph.sprite.name);
			Assert.False(TestHost.Get<Image>(interact, "keyboardOutput").enabled);
			Preferences.ResetToDefaults();
			// After the reset, Jump has no keyboard binding, just as it started.
			Assert.Empty(OptionsScreen.KeyboardBindings(ActionID.Jump));
		}

		[Fact]
		public void Rule_CapturedInputReplacesBindingAndSurvivesReload()
		{
			ControlMapper mapper = OptionsScreen.Mapper(out OptionsMenu menu);
			ControlMapperButton jump = OptionsScreen.Row(mapper, ActionID.Jump, Target.Button);

			OptionsScreen.Remap(jump, KeyCode.J);
			// The second capture replaces J instead of adding K, so Jump keeps a single binding.
			OptionsScreen.Remap(jump, KeyCode.K);
			Assert.Equal(KeyCode.K, Assert.Single(OptionsScreen.KeyboardBindings(ActionID.Jump)).keyCode);

			// K taken by another action leaves Jump without it.
			OptionsScreen.Remap(OptionsScreen.Row(mapper, ActionID.Interact, Target.Button), KeyCode.K);
			Assert.Empty(OptionsScreen.KeyboardBindings(ActionID.Jump));
			Assert.Equal(KeyCode.K, Assert.Single(OptionsScreen.KeyboardBindings(ActionID.Interact)).keyCode);

			// Saved, then reloaded from disk after the maps were lost.
			menu.SaveChanges();
			// An empty override set plus a ControlMaps update rebuilds the maps without Interact's
			// K. RevertChanges then reloads the saved file and restores it.
			Preferences.Current.inputMap = new UserInputMapPreferences();
			Preferences.FireUpdate(PreferenceCategory.ControlMaps);
			Assert.Empty(OptionsScreen.KeyboardBindings(ActionID.Interact));
			menu.RevertChanges();
			Assert.Equal(KeyCode.K, Assert.Single(OptionsScreen.KeyboardBindings(ActionID.Interact)).keyCode);
			Assert.Empty(OptionsScreen.KeyboardBindings(ActionID.Jump));
			Preferences.ResetToDefaults();
		}

		[Fact]
		public void Rule_RemovingOverrideRestoresDefault()
		{
			ControlMapper mapper = OptionsScreen.Mapper(out OptionsMenu menu);
			ControlMapperButton left = OptionsScreen.Row(mapper, ActionID.MoveH, Target.NegativeSplit);
			ControlMapperButton right = OptionsScreen.Row(mapper, ActionID.MoveH, Target.PositiveSplit);
			InputAction moveH = ReInput.mapping.GetAction(ActionID.MoveH);
			// Each binding is written as key:contribution, for example A:Negative, so the order
			// and the axis half can be compared as text.
			string Bindings() => string.Join(",", OptionsScreen.KeyboardBindings(ActionID.MoveH).Select(map => map.keyCode + ":" + map.axisContribution));
			// The default bindings are captured before any override, to compare with once both
			// overrides are gone.
			string defaults = Bindings();

			// Each half of an axis takes its own key.
			OptionsScreen.Remap(left, KeyCode.A);
			OptionsScreen.Remap(right, KeyCode.D);
			Assert.True(OptionsScreen.KeyboardSet.HasOverride(moveH, Target.NegativeSplit));
			Assert.True(OptionsScreen.KeyboardSet.HasOverride(moveH, Target.PositiveSplit));
			Assert.Equal("A:Negative,D:Positive", Bindings());

			// Removing one half's override leaves the other; removing both gives the default maps.
			left.RemoveOverride();
			Assert.False(OptionsScreen.KeyboardSet.HasOverride(moveH, Target.NegativeSplit));
			Assert.False(TestHost.Get<Button>(left, "removeOverrideButton").interactable);
			Assert.Equal("D:Positive", Bindings());
			right.RemoveOverride();
			Assert.Equal(defaults, Bindings());
			Assert.True(menu.HasPendingChanges);
			Preferences.ResetToDefaults();
		}
	}
}
