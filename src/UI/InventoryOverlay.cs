using System;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// The "inventory" overlay. Opening plays the intro and shows the pause image and the item
	/// preview; a close request plays the closing animation, which closes the overlay at its end.
	/// While open, the tab buttons step through the tabs and the preview takes its rotate input.
	/// </summary>
	public class InventoryOverlay : OverlayInterface
	{
		/// <summary>
		/// The panel of each tab: a tab's index in the tab group is its value.
		/// </summary>
		public enum PanelName
		{
			ItemsAndTools,
			Quests,
			DialogueHistory
		}

		/// <summary>
		/// Raised each time the inventory opens.
		/// </summary>
		public static event Action InventoryOpened = delegate { };

		[Header("Components")]
		[SerializeField, Required]
		private InventoryTabGroup tabGroup;
		[SerializeField, Required]
		private InventoryOverlayPreview preview;

		private InventoryOverlayAnimations animations;
		private Player player;

		protected override void Awake()
		{
			base.Awake();
			animations = GetComponent<InventoryOverlayAnimations>();
			player = ReInput.players.GetPlayer(0);
			tabGroup.ItemChanged += TabGroupOnItemChanged;
		}

		private void OnDestroy()
		{
			tabGroup.ItemChanged -= TabGroupOnItemChanged;
		}

		private void Update()
		{
			// Tabs and the preview take no input during the intro, a tab switch or the close.
			if (!IsOpen || animations.IsBusy)
			{
				return;
			}

			if (!UIFunctions.IsFocused)
			{
				if (player.GetButtonDown(ActionID.UINextTab))
				{
					animations.GoToNextTabIfNotBusy();
				}
				else if (player.GetButtonDown(ActionID.UIPrevTab))
				{
					animations.GoToPrevTabIfNotBusy();
				}
			}

			preview.UpdateInput();
		}

		public override void Open()
		{
			base.Open();
			GameOverlays.Self.Visuals.SetInventoryPauseVisible(true);
			preview.EnablePreview();
			animations.PlayIntro();
			InventoryOpened();
		}

		public override void Close()
		{
			bool wasOpen = IsOpen;
			base.Close();
			if (!wasOpen)
			{
				return;
			}

			preview.DisablePreview();
			GameOverlays.Self.Visuals.SetInventoryPauseVisible(false);
		}

		/// <summary>
		/// Refused while an animation runs; otherwise the closing animation closes the overlay when
		/// it ends, so it still reads as open until then.
		/// </summary>
		public override bool RequestClose()
		{
			if (animations.IsBusy)
			{
				return false;
			}

			animations.PlayClose();
			return true;
		}

		private void TabGroupOnItemChanged(Tab tab)
		{
			preview.SetTabInfo((PanelName)Mathf.Clamp(tabGroup.CurrentIndex, 0, (int)PanelName.DialogueHistory));
		}
	}
}
