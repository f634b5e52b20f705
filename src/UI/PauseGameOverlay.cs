/*
 * Pause menu overlay. Opening freezes game time and audio and closing restores both. Cancel
 * requests are refused while nested panels or focused UI are active, and the menu and quit buttons
 * each ask for confirmation first.
 */
using ObraNex.ENA4.Audio;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	public class PauseGameOverlay : OverlayInterface
	{
		[SerializeField, Required]
		private PanelGroup panelGroup = default;
		[SerializeField, Required]
		private IdleFader idleFader = default;

		[Header("FMOD Audio Events")]
		[SerializeField]
		private FMODUnity.EventReference overlayOpenedEventRef = default;
		[SerializeField]
		private FMODUnity.EventReference overlayCloseEventRef = default;

		private void Update()
		{
			if (!IsOpen)
				return;

			// The idle fader fades only while the panel group shows its first panel (index 0), and
			// the check runs only while the overlay is open.
			idleFader.ShouldFade = panelGroup.CurrentIndex == 0;
		}

		public override void Open()
		{
			base.Open();

			TimeManager.Pause();
			AudioPlayback.PauseAudio();
			AudioEvent.PlayOneShotIfDefined(overlayOpenedEventRef);
		}
		public override void Close()
		{
			base.Close();

			TimeManager.Unpause();
			AudioPlayback.UnpauseAudio();
			AudioEvent.PlayOneShotIfDefined(overlayCloseEventRef);
		}
		private void OnDestroy()
		{
			// Undoes the pause on destruction, so time and audio are not left paused if the
			// overlay goes away while open.
			TimeManager.Unpause();
			AudioPlayback.UnpauseAudio();
		}
		public override bool RequestClose()
		{
			// Refuses the close while UIFunctions reports focus or the panel group has a parent
			// panel, leaving the overlay open.
			if (UIFunctions.IsFocused || panelGroup.HasParentPanel)
				return false;

			Close();
			return true;
		}

		public void RequestReturnToMenu()
		{
			// Confirming loads the Menu scene through ChangeScene. The second callback does
			// nothing, so declining only dismisses the window.
			UIFunctions.CreateConfirmationWindow(
				new ENAConfirmationWindow.CustomRequest(
					() => ChangeScene("Menu"),
					() => { },
					"Вернуться в главное меню?",
					"Вы уверены, что хотите вернуться в главное меню?" +
					"\n\n<color=yellow><i>Вы потеряете весь несохранённый прогресс.</i></color>",
					"Выйти", "Назад", 1f),
				Resources.Load<GameObject>("UI/Confirmation Window"),
				GetComponentInParent<Canvas>());
		}
		private void ChangeScene(string destination)
		{
			// Only the Menu destination stops all audio before the scene change starts.
			if (destination == "Menu")
				AudioPlayback.StopAllAudio();

			SceneChanger changer = new SceneChanger(
				destination,
				Color.black,
				1f,
				1f,
				SceneChanger.NotifyType.None);
			changer.GoToDestination();
		}

		public void RequestCloseGame()
		{
			UIFunctions.CreateConfirmationWindow(
				new ENAConfirmationWindow.CustomRequest(
					CloseGame,
					() => { },
					"Выйти из игры?",
					"Вы уверены, что хотите выйти?" +
					"\n\n<color=yellow><i>Вы потеряете весь несохранённый прогресс.</i></color>",
					"Выйти", "Назад", 2f),
				Resources.Load<GameObject>("UI/Confirmation Window"),
				GetComponentInParent<Canvas>());
		}
		private static void CloseGame()
		{
			ENAApplication.CloseGame();
		}
	}
}
