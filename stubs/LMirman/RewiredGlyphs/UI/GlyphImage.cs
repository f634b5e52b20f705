// Stand-in for the glyph UI (LMirman.RewiredGlyphs.UI): an Image showing an action's glyph.
using LMirman.RewiredGlyphs.Components;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace LMirman.RewiredGlyphs.UI
{
	public class GlyphImage : GlyphDisplay
	{
		[SerializeField]
		private Image image;

		public override void SetGlyph(Glyph glyph, AxisRange axisRange)
		{
			if (image != null)
			{
				image.sprite = glyph.GetSprite(axisRange);
			}
		}
	}
}
