/*
 * Supplies the title, description, model, sprite, icon settings and video clip that a preview can
 * show for one inventory entry.
 */
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.Video;

namespace ObraNex.ENA4 {
	public interface IInventoryPreview {
		string PreviewTitle { get; }
		string PreviewDescription { get; }

		InventoryPreviewModel PreviewModel { get; }
		Sprite PreviewSprite { get; }

		InterfaceExposureAnimator.ValueTarget IconValueTarget { get; }
		Material IconReferenceMaterial { get; }

		VideoClip PreviewCinematic { get; }
	}
}
