/*
 * Exercises the HUD, screen effects, shake, vibration, audio and sprite animation in the test
 * host. Each test starts from TestHost.Start and advances time with TestHost.Step, whose frame
 * counts here work out at sixty to a second. HudEffectKit supplies shared setup: a player under a
 * main camera at the origin looking down +z, blank sprites, and an emptied letterbox filter, which
 * outlives scenes. Most tests set private serialized fields through TestHost.Set or TestHost.Build
 * before a component wakes, then assert on static state such as GlobalScreenShake.Angle,
 * LetterboxFilter or Vibration. Preference changes to shake and vibration are put back in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using LMirman.Utilities.UI;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.Audio.Components;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	internal static class HudEffectKit
	{
		/// <summary>The letterbox filter outlives scenes: drops requests other tests left, as a fresh start has none.</summary>
		public static void ClearLetterbox()
		{
			// Reads the filter's private request list by reflection and empties it, then steps
			// half a second so the filter can react to the empty list before the caller asserts.
			TestHost.Get<List<LetterboxFilter.FitParameters>>(LetterboxFilter.GetInstance(), "fitParametersList").Clear();
			TestHost.Step(30);
		}

		/// <summary>A main camera at the origin looking down +z, and a player under it, as a level holds them.</summary>
		public static PlayerCore Player() => TestHost.Player(new Vector3(0f, -1.5f, 0f), settle: false, level: false);

		/// <summary>
		/// Each sprite has no texture and a 4 by 4 rect; they differ only as objects, which is all
		/// that the Assert.Same checks need.
		/// </summary>
		public static Sprite[] Sprites(int count) => Enumerable.Range(0, count).Select(i => Sprite.Create(null, new Rect(0, 0, 4, 4), Vector2.zero)).ToArray();
	}

	/// <summary>
	/// Instantiates the HUD prefab from Resources and checks, in one scene, its save notice, input
	/// guide rows, interaction prompt, quick-time meter and quest banners.
	/// </summary>
	public class J32_HudTests
	{
		[Fact]
		public void J32_Hud()
		{
			TestHost.Start();
			GameObject hud = Object.Instantiate(Resources.Load<GameObject>("HUD"));
			PlayerCore player = HudEffectKit.Player();
			TestHost.Step(2);

			// A save plays the save notice.
			SaveFile.WriteSave();
			TestHost.Step(6);
			Assert.True(hud.transform.Find("Save Notification").GetComponent<Animator>().GetBool("Save"));

			// An input guide in the level puts its action on the HUD until its save key is cleared.
			InputGuide.InputAction action = new InputGuide.InputAction();
			TestHost.Set(action, "description", "Walk around");
			TestHost.Set(action, "saveKey", "s9_walk");
			TestHost.Set(action, "prerequisites", new InputGuide.InputAction.Prerequisite[0]);
			// The action has no prerequisites, so its row shows as soon as the guide is built;
			// marking its save key later hides the row.
			InputGuide guide = TestHost.Build<InputGuide>("Guide", ("inputActions", new List<InputGuide.InputAction> { action }));
			TestHost.Step();
			// Finds the row by its text with Single, so a missing or duplicated row also fails the
			// test.
			HUDInputGuideGlyph row = hud.GetComponentsInChildren<HUDInputGuideGlyph>(true).Single(glyph => glyph.GetComponentInChildren<TMP_Text>(true).text == "Walk around");
			Assert.True(row.gameObject.activeSelf);
			guide.MarkSaveKeyTrue("s9_walk");
			TestHost.Step();
			Assert.False(row.gameObject.activeSelf);

			// The player's own guides suggest moving after eight seconds standing still.
			TestHost.Build<PlayerInputGuides>("Guides", ("playerCore", player), ("suggestBasicInputs", true));
			// Seven seconds standing still is short of the eight-second threshold; two more, nine
			// in all, pass it and write the suggestion flag to the save.
			TestHost.Step(7 * 60);
			Assert.False(SaveFile.CurrentSave.GetValue(DataType.InputGuide, "player_suggest_move", false));
			TestHost.Step(2 * 60);
			Assert.True(SaveFile.CurrentSave.GetValue(DataType.InputGuide, "player_suggest_move", false));

			// Looking at an interactable shows the prompt.
			CanvasGroup prompt = hud.transform.Find("Interaction").GetComponent<CanvasGroup>();
			Assert.Equal(0f, prompt.alpha);
			// The box sits two units ahead of the camera along +z, where the player's interactor
			// looks.
			Interactable box = TestHost.Build<Interactable>("Box", new[] { typeof(BoxCollider) });
			box.transform.position = new Vector3(0f, 0f, 2f);
			TestHost.Step(3);
			Assert.Same(box, player.Interactor.Target);
			Assert.Equal(1f, prompt.alpha);

			// The quick-time meter shows only during a quick-time event.
			Canvas meter = hud.transform.Find("Quick Time Event").GetComponent<Canvas>();
			Assert.False(meter.enabled);
			player.Status.StartQuickTimeAction(1f, 0.5f);
			TestHost.Step();
			Assert.True(meter.enabled);
			Assert.InRange(meter.transform.Find("Fill").GetComponent<Image>().fillAmount, 0.2f, 0.5f);
			player.Status.ClearQuickTimeAction();
			Assert.False(meter.enabled);

			// Quest banners are queued and shown one after another.
			HUDSlotMachineMain.TryPlayNotification("NEW QUEST", HUDSlotMachineMain.Style.GoodRoll, HUDSlotMachineMain.Type.QuestStart);
			HUDSlotMachineMain.TryPlayNotification("QUEST DONE", HUDSlotMachineMain.Style.Spinning, HUDSlotMachineMain.Type.QuestComplete);
			Transform banner = hud.transform.Find("Slot Machine");
			TMP_Text bannerText = banner.Find("Text").GetComponent<TMP_Text>();
			TestHost.Step(60);
			Assert.Equal("NEW QUEST", bannerText.text);
			Assert.True(banner.GetComponent<CanvasGroup>().alpha > 0f);
			TestHost.Step(300);
			Assert.Equal("NEW QUEST", bannerText.text);
			TestHost.Step(60);
			Assert.Equal("QUEST DONE", bannerText.text);
			// Reloads the slot written at the start of the test, before the guide keys were set.
			SaveFile.LoadSave(MetaSaveFile.Current.SaveIndex);
		}
	}

	/// <summary>
	/// One scene runs four screen-space effects in turn: a fade, a timed letterbox, a video
	/// transition and a full-screen character.
	/// </summary>
	public class J33_ScreenEffectsTests
	{
		[Fact]
		public void J33_ScreenEffects()
		{
			TestHost.Start();
			HudEffectKit.Player();

			// A fade emitter spawns its effect through the manager and fades it in, then out.
			GameObject template = TestHost.Build<ScreenSpaceEffect>("Fade Effect", new[] { typeof(Image) }).gameObject;
			template.AddComponent<FadeScreenEffect>();
			FadeEffectEmitter fade = TestHost.Build<FadeEffectEmitter>("Fade", ("effectTemplate", template));
			fade.Play();
			TestHost.Step(70);
			Image fadeImage = ScreenSpaceEffectManager.FindScreenSpaceEffect(template).GetComponent<Image>();
			Assert.NotSame(template.GetComponent<Image>(), fadeImage);
			// After 70 frames the copy's alpha is 1 to three decimals, so the fade-in has
			// completed.
			Assert.Equal(1f, fadeImage.color.a, 3);
			fade.Stop();
			TestHost.Step(70);
			Assert.False(fadeImage.enabled);

			// A letterbox emitter draws 4:3 side bars on the 16:9 screen for its duration.
			HudEffectKit.ClearLetterbox();
			// LetterboxInstance is a private nested type, so the entry is made with Activator and
			// its fit parameters are set through reflection.
			Type entryType = typeof(LetterboxFilterEmitter).GetNestedType("LetterboxInstance", BindingFlags.NonPublic);
			object entry = Activator.CreateInstance(entryType, true);
			TestHost.Set(TestHost.Get<object>(entry, "fitParameters"), "ratio", new Vector2Int(4, 3));
			TestHost.Set(entry, "duration", 1f);
			Array entries = Array.CreateInstance(entryType, 1);
			entries.SetValue(entry, 0);
			TestHost.Build<LetterboxFilterEmitter>("Letterbox", ("letterboxInstances", entries)).SetFit(0);
			TestHost.Step(10);
			Assert.True(LetterboxFilter.GetIsActive());
			// Strength (1, 0) means the side-bar axis is at full strength and the top and bottom
			// at none.
			Assert.Equal(new Vector2(1f, 0f), LetterboxFilter.GetStrengthValues());
			// On the 1920 by 1080 screen a 4:3 picture is 1080 × 4 / 3 = 1440 wide, leaving 480
			// units split into two side bars of 240.
			Assert.Equal(240f, TestHost.Get<Image>(LetterboxFilter.GetInstance(), "left").rectTransform.sizeDelta.x);
			TestHost.Step(60);
			// Seventy frames after SetFit, past the one-second duration, the request has gone and
			// the filter is off.
			Assert.False(LetterboxFilter.GetIsActive());

			// A video transition plays its clip full screen and changes scene at its end.
			ScreenSpaceVideoTransition transition = TestHost.Build<ScreenSpaceVideoTransition>("Video Transition",
				("clip", new VideoClip { length = 0.5 }), ("sceneChanger", new SceneChanger("S9 After Video")));
			TestHost.Step();
			transition.PlayVideoTransition();
			ScreenSpaceVideo video = TestHost.Get<ScreenSpaceVideo>(transition, "screenVideo");
			Assert.True(video.CanvasComponent.enabled && video.Player.isPlaying);
			// The clip is half a second long; 40 frames, two thirds of a second, carry it past its
			// end to the scene change.
			TestHost.Step(40);
			Assert.Equal("S9 After Video", SceneManager.GetActiveScene().name);
			// Lifts the restriction the transition holds on GameContext, keyed by the transition
			// object.
			GameContext.RemoveRestriction(transition);

			// A character animation is shown full screen, between the bars of a 21:9 letterbox, and a stop hides it.
			LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(21, 9, LetterboxFilter.FitMode.UseHorizontals, Color.black, 0f, 0f, this));
			SpriteAnimator.Animation talk = new SpriteAnimator.Animation();
			Sprite[] face = HudEffectKit.Sprites(1);
			TestHost.Set(talk, "sprites", face);
			ScreenSpaceCharacter.SetScalingMode(PivotedLayoutElement.ScalingMode.Letterbox);
			ScreenSpaceCharacter.Play(talk);
			TestHost.Step(2);
			SpriteAnimator character = Object.FindObjectsOfType<SpriteAnimator>().Single(a => a.Current == talk);
			Assert.Same(face[0], character.GetComponent<Image>().sprite);
			// On a 1920-wide screen a 21:9 frame is about 823 units high, leaving bars of about
			// 129 top and bottom; the Letterbox scaling mode sizes the character to the height
			// between them.
			Assert.Equal(1080f - 2f * 129f, ((RectTransform)character.transform).sizeDelta.y, 1);
			LetterboxFilter.ClearFit(this);
			ScreenSpaceCharacter.Stop();
			Assert.False(character.gameObject.activeInHierarchy);
		}
	}

	/// <summary>
	/// Covers shake from an emitter, from direct instances and from a timeline track, and rumble
	/// scaled by preferences.
	/// </summary>
	public class J34_ScreenShakeAndVibrationTests
	{
		[Fact]
		public void J34_ScreenShakeAndVibration()
		{
			TestHost.Start();
			HudEffectKit.Player();
			TestHost.Step();

			// An emitter's shake reaches the camera through the player's viewer and ends with its duration.
			SinShakeAsset shake = ScriptableObject.CreateInstance<SinShakeAsset>();
			TestHost.Set(shake, "screenShake", new SinScreenShake { duration = 1f });
			TestHost.Build<ScreenShakeEmitter>("Shaker", ("screenShakes", new List<ScreenShakeAsset> { shake })).PlayShake(0);
			TestHost.Step(8);
			// Eight frames in, the sine's horizontal angle is near its peak of 1.
			Assert.InRange(GlobalScreenShake.Angle.x, 0.9f, 1f);
			TestHost.Step(60);
			// Sixty-eight frames after the shake started, past its one-second duration, the angle
			// is back to zero.
			Assert.Equal(Vector2.zero, GlobalScreenShake.Angle);

			// Rumble is scaled by the vibration preference, from the emitter and the console.
			Joystick pad = ReInput.StandInConnectJoystick();
			try
			{
				Preferences.Current.accessibility.vibrationScalar.Value = 0.5f;
				TestHost.Add<VibrationEmitter>().VibrateModerate(1f);
				// With the scalar at 0.5 the pad's motor reads 0.1, which is half the strength the
				// moderate call asks for.
				Assert.Equal(0.1f, pad.GetVibration(0), 4);
				DevConsole.ProcessInput("vibrate_stop");
				Assert.Equal(0f, Vibration.GetVibration());
				DevConsole.ProcessInput("vibrate_play 0.8");
				// The console's vibrate_play 0.8 is scaled the same way: 0.8 × 0.5 = 0.4.
				Assert.Equal(0.4f, Vibration.GetVibration(), 4);
				Vibration.StopVibration();
				// Under VibrationPreference.Никогда, PlayVibration(1f) leaves the level at 0.
				Preferences.Current.input.vibrationPreference = VibrationPreference.Никогда;
				Vibration.PlayVibration(1f);
				Assert.Equal(0f, Vibration.GetVibration());
			}
			finally
			{
				Preferences.Current.accessibility.vibrationScalar.Value = 1f;
				Preferences.Current.input.vibrationPreference = VibrationPreference.КогдаКонтроллерЯвляетсяОсновным;
				ReInput.StandInDisconnectJoystick(pad);
			}
		}

		[Fact]
		public void ShakeInstances_ExpireAndScaleByPreference()
		{
			TestHost.Start();
			PlayerViewer viewer = HudEffectKit.Player().Viewer;
			TestHost.Step();
			// Halves the strength of every shake that honours preferences; finally restores 1.
			Preferences.Current.accessibility.screenShakeScalar.Value = 0.5f;
			try
			{
				// A quarter into the scaled shake its vertical sine peaks at half strength; the shake
				// that ignores the preference is an eighth in, at full strength. The two are summed.
				SinScreenShake scaled = new SinScreenShake { duration = 1f };
				SinScreenShake fixedShake = new SinScreenShake { duration = 2f, ignorePreferences = true };
				viewer.ApplyScreenShake(new ScreenShakeInstance(scaled));
				viewer.ApplyScreenShake(new ScreenShakeInstance(fixedShake));
				// Fifteen frames is 0.25 s: a quarter of the 1-second shake and an eighth of the
				// 2-second one.
				TestHost.Step(15);
				Assert.Equal(1f, GlobalScreenShake.Angle.x, 2);
				// Vertically, the halved peak gives 0.5 and the full-strength shake gives sin(π/4)
				// ≈ 0.707, for about 1.207 in all.
				Assert.Equal(0.5f + Mathf.Sin(Mathf.PI / 4f), GlobalScreenShake.Angle.y, 2);
				// Shakes are cancelled by the shake objects the instances were built from.
				viewer.CancelScreenShake(scaled);
				viewer.CancelScreenShake(fixedShake);
				TestHost.Step();
				Assert.Equal(Vector2.zero, GlobalScreenShake.Angle);

				// A random shake holds its strength to its end, then expires.
				viewer.ApplyScreenShake(new ScreenShakeInstance(new RandomizeScreenShake { duration = 0.5f }));
				// Twenty frames, a third of a second, are inside the half-second duration; after
				// forty, two thirds of a second, the shake has expired.
				TestHost.Step(20);
				Assert.NotEqual(Vector2.zero, GlobalScreenShake.Angle);
				TestHost.Step(20);
				Assert.Equal(Vector2.zero, GlobalScreenShake.Angle);
			}
			finally
			{
				Preferences.Current.accessibility.screenShakeScalar.Value = 1f;
			}
		}

		[Fact]
		public void ScreenShakeTrack_RunsEachClipOverItsOwnLength()
		{
			TestHost.Start();
			TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
			// The clip starts one second into the timeline and lasts two, so it ends at 3 s.
			TimelineClip clip = timeline.CreateTrack<ScreenShakeTrack>("Shake").CreateClip<SinScreenShakePlayableAsset>();
			clip.start = 1d;
			clip.duration = 2d;
			TestHost.Add<PlayableDirector>().Play(timeline);
			// A quarter second into the clip is an eighth of its length: the peak of two cycles.
			TestHost.Step(75);
			Assert.InRange(GlobalScreenShake.Angle.x, 0.95f, 1f);
			// Seven eighths through, the second cycle is at its trough; after the clip the shake is gone.
			TestHost.Step(90);
			Assert.InRange(GlobalScreenShake.Angle.x, -1f, -0.95f);
			TestHost.Step(20);
			Assert.Equal(Vector2.zero, GlobalScreenShake.Angle);
		}
	}

	/// <summary>
	/// Checks the FMOD side: bus pausing and the pause reverb, the music volume preference, the UI
	/// select sound and a one-shot emitter.
	/// </summary>
	public class J35_AudioTests
	{
		private static Bus Bus(string path) => RuntimeManager.GetBus(path);

		/// <summary>
		/// A bus counts as paused only when getPaused succeeds and reports true, so a failing call
		/// reads as not paused.
		/// </summary>
		private static bool Paused(string path) => Bus(path).getPaused(out bool paused) == FMOD.RESULT.OK && paused;

		[Fact]
		public void J35_Audio()
		{
			TestHost.Start();
			// These are the four content buses that pausing must pause; PauseReverb is checked on
			// its own because it moves the other way.
			string[] content = { "bus:/Music", "bus:/SFX", "bus:/Voicelines", "bus:/Ambience" };

			// Pausing pauses the content buses and opens the pause reverb; unpausing undoes both; stopping ends the sounds.
			EventInstance music = RuntimeManager.CreateInstance("event:/Music/S9 Theme");
			music.start();
			AudioPlayback.PauseAudio();
			Assert.All(content, path => Assert.True(Paused(path)));
			Bus("bus:/PauseReverb").getMute(out bool reverbMuted);
			Assert.False(reverbMuted);
			AudioPlayback.UnpauseAudio();
			Assert.All(content, path => Assert.False(Paused(path)));
			Bus("bus:/PauseReverb").getMute(out reverbMuted);
			Assert.True(reverbMuted);
			AudioPlayback.StopAllAudio();
			music.getPlaybackState(out PLAYBACK_STATE state);
			Assert.Equal(PLAYBACK_STATE.STOPPED, state);

			// The music volume preference sets the music bus.
			float musicVolume = Preferences.Current.audio.GetPrefValue(AudioPreferences.PrefCategory.Music);
			Preferences.Current.audio.SetPrefValue(AudioPreferences.PrefCategory.Music, 0.3f);
			Bus("bus:/Music").getVolume(out float volume);
			Assert.Equal(0.3f, volume, 4);
			Preferences.Current.audio.SetPrefValue(AudioPreferences.PrefCategory.Music, musicVolume);

			// Selecting a control plays its UI sound; a one-shot emitter does not stack its event.
			EventSystem events = TestHost.Add<EventSystem>();
			InterfaceAudioEmitter button = TestHost.Build<InterfaceAudioEmitter>("Button", ("emitOnSelect", true));
			TestHost.Step(10);
			// Takes the count of recorded one-shots first, so the check is on exactly the one that
			// selection adds.
			int played = RuntimeManager.StandInPlayedOneShots.Count;
			events.SetSelectedGameObject(button.gameObject);
			Assert.Equal(played + 1, RuntimeManager.StandInPlayedOneShots.Count);
			Assert.Equal("event:/UI/Components/ui_selectable_select", RuntimeManager.StandInPlayedOneShots.Last());

			OneShotEmitter oneShot = TestHost.Build<OneShotEmitter>("Bell", ("eventRef", EventReference.Find("event:/SFX/S9 Bell")));
			oneShot.PlayEvent();
			EventInstance first = TestHost.Get<EventInstance>(oneShot, "instance");
			oneShot.PlayEvent();
			// The second PlayEvent keeps the same instance handle, and that instance is still
			// playing, so a repeat does not start a second event.
			Assert.Equal(first.handle, TestHost.Get<EventInstance>(oneShot, "instance").handle);
			first.getPlaybackState(out state);
			Assert.Equal(PLAYBACK_STATE.PLAYING, state);
			AudioPlayback.StopAllAudio();
		}

		/// <summary>
		/// A scene-persistent controller keyed s9_theme survives two scene loads, takes or resets
		/// parameters from newcomers with the same key, and ends when a scene lacks that key.
		/// </summary>
		[Fact]
		public void MusicController_KeyedSurvivesSceneLoadAndHandsOver()
		{
			TestHost.Start();
			// Builds the controller on an inactive object, so its key, persistence and transfer
			// method are in place before it wakes; activation then runs its setup.
			MusicController Build(MusicController.ParamTransferMethod transfer, params ParamRef[] parameters)
			{
				GameObject go = new GameObject("Music");
				go.SetActive(false);
				StudioEventEmitter emitter = go.AddComponent<StudioEventEmitter>();
				emitter.EventReference = EventReference.Find("event:/Music/S9 Theme");
				emitter.Params = parameters;
				MusicController controller = go.AddComponent<MusicController>();
				TestHost.Set(controller, "key", "s9_theme");
				TestHost.Set(controller, "isScenePersistent", true);
				TestHost.Set(controller, "paramTransferMethod", transfer);
				go.SetActive(true);
				return controller;
			}

			MusicController playing = Build(MusicController.ParamTransferMethod.ExplictlySetOther);
			TestHost.Step();
			EventInstance instance = playing.EventEmitter.EventInstance;

			// The next scene's controller of the same key wakes with the load, hands its parameters over and goes.
			MusicController newcomer = null;
			// SceneBuilders runs the lambda when the named scene loads; newcomer is captured so
			// the test can see it was destroyed.
			EngineHost.SceneBuilders["S9 Music A"] = _ => newcomer = Build(MusicController.ParamTransferMethod.ApplyToOther, new ParamRef { Name = "Intensity", Value = 1f });
			// On the default hand-over, a parameter the newcomer does not set goes back to its initial value.
			EngineHost.SceneBuilders["S9 Music B"] = _ => Build(MusicController.ParamTransferMethod.ExplictlySetOther);
			try
			{
				SceneManager.LoadScene("S9 Music A");
				TestHost.Step(2);
				// The newcomer compares equal to null because Unity reports destroyed objects that
				// way, while the original keeps playing.
				Assert.True(newcomer == null && playing != null && playing.EventEmitter.IsPlaying());
				// The kept instance has Intensity 1, which it got from the newcomer through
				// ApplyToOther.
				instance.getParameterByName("Intensity", out float intensity);
				Assert.Equal(1f, intensity);
				// The kept controller is still the one in the lookup, read here with the key in
				// upper case.
				Assert.Same(playing, MusicController.Lookup["S9_THEME"]);
				SceneManager.LoadScene("S9 Music B");
				TestHost.Step();
				Assert.True(playing != null);
				instance.getParameterByName("Intensity", out intensity);
				// Scene B's controller sets no parameters, so Intensity falls back to 0.
				Assert.Equal(0f, intensity);
			}
			finally
			{
				// Removes both builders even on failure, so no later load of these scene names
				// runs them.
				EngineHost.SceneBuilders.Remove("S9 Music A");
				EngineHost.SceneBuilders.Remove("S9 Music B");
			}

			// A scene without that key ends it.
			SceneManager.LoadScene("S9 Quiet");
			TestHost.Step(2);
			Assert.True(playing == null);
			Assert.False(instance.isValid());
			Assert.False(MusicController.Lookup.ContainsKey("s9_theme"));
		}
	}

	/// <summary>
	/// Covers sprite frame animation, aspect fitting, directional views, billboards, barrier fades
	/// and shape keys, plus how a sprite animation ends.
	/// </summary>
	public class J36_SpritesAndAnimationTests
	{
		/// <summary>
		/// Builds an animation with its private sprites and end behaviour set through reflection.
		/// </summary>
		private static SpriteAnimator.Animation Animation(Sprite[] sprites, SpriteAnimator.AnimationEndBehavior end)
		{
			SpriteAnimator.Animation animation = new SpriteAnimator.Animation();
			TestHost.Set(animation, "sprites", sprites);
			TestHost.Set(animation, "endBehavior", end);
			return animation;
		}

		[Fact]
		public void J36_SpritesAndAnimation()
		{
			TestHost.Start();
			HudEffectKit.Player();

			// A keyed sprite animation advances a frame every interval.
			Sprite[] walk = HudEffectKit.Sprites(3);
			SpriteAnimator.SAnimationClip clip = new SpriteAnimator.SAnimationClip { key = "walk", animation = Animation(walk, SpriteAnimator.AnimationEndBehavior.Restart) };
			SpriteAnimator animator = TestHost.Build<SpriteAnimator>("Npc", new[] { typeof(SpriteRenderer) }, ("animationClips", new[] { clip }));
			SpriteRenderer npc = animator.GetComponent<SpriteRenderer>();
			// The animation is played as "Walk" though the clip key is "walk", and its first
			// sprite shows at once.
			animator.Play("Walk");
			Assert.Same(walk[0], npc.sprite);
			TestHost.Step(9);
			Assert.Same(walk[1], npc.sprite);
			// With Restart, 21 frames into the three-sprite loop it has wrapped back to the first
			// sprite.
			TestHost.Step(12);
			Assert.Same(walk[0], npc.sprite);

			// On a UI image, the aspect fitter takes the shown sprite's width over height.
			Sprite wide = Sprite.Create(null, new Rect(0, 0, 16, 9), Vector2.zero);
			SpriteAnimator portrait = TestHost.Build<SpriteAnimator>("Portrait", new[] { typeof(Image), typeof(AspectRatioFitter), typeof(AspectRatioCalculator) });
			portrait.Play(Animation(new[] { wide }, SpriteAnimator.AnimationEndBehavior.Restart));
			// The 16 by 9 sprite gives 16 / 9 ≈ 1.778.
			Assert.Equal(16f / 9f, portrait.GetComponent<AspectRatioFitter>().aspectRatio, 4);

			// A directional sprite shows the view the camera stands in, from its first frame.
			Sprite[] views = HudEffectKit.Sprites(4);
			DirectionalSpriteFrames frames = ScriptableObject.CreateInstance<DirectionalSpriteFrames>();
			TestHost.Set(frames, "directionFrames", views.Select(view =>
			{
				DirectionalSpriteFrames.DirectionSpriteFrames set = new DirectionalSpriteFrames.DirectionSpriteFrames();
				TestHost.Set(set, "frames", new[] { view });
				return set;
			}).ToArray());
			SpriteRenderer statue = new GameObject("Sprite").AddComponent<SpriteRenderer>();
			DirectionalSprite directional = TestHost.Build<DirectionalSprite>("Statue", ("spriteRenderer", statue), ("frames", frames));
			// At z = 5 and turned 180°, the statue faces the camera at the origin and shows view
			// 0; turned to 90° below, it shows view 1.
			directional.transform.SetPositionAndRotation(new Vector3(0f, 0f, 5f), Quaternion.Euler(0f, 180f, 0f));
			List<int> updates = new List<int>();
			// Records the angle index passed with each update, one entry per update received.
			directional.OnSpriteUpdated += (sprite, frame, angle) => updates.Add(angle);
			TestHost.Step();
			Assert.Same(views[0], statue.sprite);
			directional.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			TestHost.Step();
			Assert.Same(views[1], statue.sprite);
			Assert.Equal(new[] { 0, 1 }, updates);

			// A billboard on a sprite turns to face the camera while the sprite is seen.
			SpriteBillboard sign = TestHost.Build<SpriteBillboard>("Sign", new[] { typeof(SpriteRenderer) });
			sign.transform.position = new Vector3(3f, 1f, 3f);
			TestHost.Step(2);
			// The expected forward points from the sign at (3, 1, 3) toward the camera with the
			// height dropped: (-3, 0, -3) normalised.
			Assert.True(Vector3.Distance(new Vector3(-3f, 0f, -3f).normalized, sign.transform.forward) < 0.01f);

			// A barrier the player touches fades out over its fade time.
			BarrierFade barrier = TestHost.Build<BarrierFade>("Barrier", new[] { typeof(BoxCollider) });
			barrier.GetComponent<BoxCollider>().isTrigger = true;
			barrier.transform.position = new Vector3(20f, 0f, 0f);
			// The walker is tagged Player and has a kinematic body, so the trigger registers it
			// while physics leaves it in place.
			GameObject walker = new GameObject("Walker") { tag = "Player" };
			walker.AddComponent<Rigidbody>().isKinematic = true;
			walker.AddComponent<BoxCollider>();
			walker.transform.position = barrier.transform.position;
			// After 90 frames, 1.5 s, the colour's alpha is about halfway, between 0.45 and 0.55.
			TestHost.Step(90);
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			barrier.GetComponent<MeshRenderer>().GetPropertyBlock(block);
			Assert.InRange(block.GetVector(Shader.PropertyToID("_Color")).w, 0.45f, 0.55f);

			// A shape key animation sets its blend shapes frame by frame, then its stop state.
			ShapeKeyAnimator.Animation blink = new ShapeKeyAnimator.Animation { frameInterval = 0.1f, endBehavior = ShapeKeyAnimator.AnimationEndBehavior.Stop };
			foreach (float weight in new[] { 100f, 50f })
			{
				ShapeKeyAnimator.AnimationFrame frame = new ShapeKeyAnimator.AnimationFrame();
				frame.states.Add(new ShapeKeyAnimator.AnimationState { index = 2, value = weight });
				blink.frames.Add(frame);
			}
			blink.stopStates.Add(new ShapeKeyAnimator.AnimationState { index = 2, value = 0f });
			ShapeKeyAnimator shapes = TestHost.Build<ShapeKeyAnimator>("Face", new[] { typeof(SkinnedMeshRenderer) },
				("animationClips", new List<ShapeKeyAnimator.SAnimationClip> { new ShapeKeyAnimator.SAnimationClip { key = "blink", animation = blink } }));
			SkinnedMeshRenderer mesh = shapes.GetComponent<SkinnedMeshRenderer>();
			TestHost.Step();
			shapes.PlayAnimation("blink");
			Assert.Equal(100f, mesh.GetBlendShapeWeight(2));
			// Eight frames is about 0.133 s, past the first interval; eight more, about 0.267 s,
			// pass the second frame and reach the stop state.
			TestHost.Step(8);
			Assert.Equal(50f, mesh.GetBlendShapeWeight(2));
			TestHost.Step(8);
			Assert.Equal(0f, mesh.GetBlendShapeWeight(2));
		}

		[Fact]
		public void SpriteAnimation_EndBehaviours()
		{
			TestHost.Start();
			Sprite[] idle = HudEffectKit.Sprites(1);
			Sprite[] wave = HudEffectKit.Sprites(2);
			// Each animator has a one-sprite idle default and plays the two-sprite wave with the
			// given end behaviour.
			SpriteRenderer Run(SpriteAnimator.AnimationEndBehavior end)
			{
				SpriteAnimator animator = TestHost.Build<SpriteAnimator>(end.ToString(), new[] { typeof(SpriteRenderer) },
					("defaultAnimation", Animation(idle, SpriteAnimator.AnimationEndBehavior.Restart)));
				animator.Play(Animation(wave, end));
				return animator.GetComponent<SpriteRenderer>();
			}

			SpriteRenderer stop = Run(SpriteAnimator.AnimationEndBehavior.Stop);
			SpriteRenderer hold = Run(SpriteAnimator.AnimationEndBehavior.HoldLastFrame);
			SpriteRenderer fallBack = Run(SpriteAnimator.AnimationEndBehavior.PlayDefault);
			SpriteRenderer gone = Run(SpriteAnimator.AnimationEndBehavior.Destroy);
			// Forty frames is two thirds of a second, after which the assertions expect the wave
			// to have ended.
			TestHost.Step(40);
			// Stop clears both the current animation and the sprite, HoldLastFrame keeps the
			// second sprite, and PlayDefault falls back to idle; Destroy removes the object, which
			// then compares equal to null.
			Assert.Null(stop.GetComponent<SpriteAnimator>().Current);
			Assert.Null(stop.sprite);
			Assert.Same(wave[1], hold.sprite);
			Assert.Same(idle[0], fallBack.sprite);
			Assert.True(gone == null);
		}
	}

	/// <summary>
	/// Checks rules of the letterbox filter and of screen-space effects on their own.
	/// </summary>
	public class HudEffectRules
	{
		[Fact]
		public void Letterbox_OldestRequestWinsAndClearsByKey()
		{
			TestHost.Start();
			HudEffectKit.ClearLetterbox();
			object first = new object();
			object second = new object();
			// Two requests with different keys are made; the first one set decides the bars while
			// it stands.
			LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(4, 3, LetterboxFilter.FitMode.UseVerticals, Color.black, 0f, 0f, first));
			LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(21, 9, LetterboxFilter.FitMode.UseHorizontals, Color.black, 0f, 0f, second));
			TestHost.Step();
			// (1, 0) comes from the 4:3 UseVerticals request; clearing it leaves the 21:9
			// UseHorizontals request, which gives (0, 1).
			Assert.Equal(new Vector2(1f, 0f), LetterboxFilter.GetStrengthValues());
			LetterboxFilter.ClearFit(first);
			TestHost.Step();
			Assert.Equal(new Vector2(0f, 1f), LetterboxFilter.GetStrengthValues());

			// At twice the reference resolution the bars overlap the screen edge along their own axis.
			Screen.SetResolution(3840, 2160, true);
			try
			{
				TestHost.Step();
				LetterboxFilter filter = LetterboxFilter.GetInstance();
				// At 3840 by 2160 the top bar sits one unit up and the left bar one unit left.
				Assert.Equal(new Vector2(0f, 1f), TestHost.Get<Image>(filter, "top").rectTransform.anchoredPosition);
				Assert.Equal(new Vector2(-1f, 0f), TestHost.Get<Image>(filter, "left").rectTransform.anchoredPosition);
			}
			finally
			{
				Screen.SetResolution(1920, 1080, true);
			}
			LetterboxFilter.ClearFit(second);
			TestHost.Step(2);
			// With no requests left, the strengths return to zero and the filter is inactive.
			Assert.Equal(Vector2.zero, LetterboxFilter.GetStrengthValues());
			Assert.False(LetterboxFilter.GetIsActive());
		}

		[Fact]
		public void ScreenSpaceEffect_AuthoredInactiveStartsOnPlay()
		{
			TestHost.Start();
			// The template is authored Inactive, so the effect taken from the emitter stays
			// Inactive until it is played.
			GameObject template = TestHost.Build<ScreenSpaceEffect>("Inactive Effect", ("initialState", ScreenSpaceEffect.State.Inactive)).gameObject;
			ScreenSpaceEffectEmitter emitter = TestHost.Add<ScreenSpaceEffectEmitter>();
			emitter.screenEffectTemplates = new[] { template };
			ScreenSpaceEffect effect = emitter.GetScreenEffect(0);
			int plays = 0;
			effect.OnPlay.AddListener(() => plays++);
			Assert.Equal(ScreenSpaceEffect.State.Inactive, effect.CurrentState);
			emitter.PlayEffect(0);
			Assert.Equal(ScreenSpaceEffect.State.Active, effect.CurrentState);
			// Pausing and playing again resumes without a second OnPlay, so plays stays 1 through
			// the stop.
			emitter.PauseEffect(0);
			emitter.PlayEffect(0);
			emitter.StopEffect(0);
			Assert.Equal(ScreenSpaceEffect.State.Inactive, effect.CurrentState);
			Assert.Equal(1, plays);
			// The emitter returns the same effect instance for the same index each time.
			Assert.Same(effect, emitter.GetScreenEffect(0));
		}
	}
}
