// Stand-in for GlyphDisplay (LMirman.RewiredGlyphs.Components): shows the glyph of an action, refreshed on rebuilds.
using Rewired;
using UnityEngine;

namespace LMirman.RewiredGlyphs.Components
{
	public abstract class GlyphDisplay : MonoBehaviour
	{
		[SerializeField]
		protected int actionId;
		[SerializeField]
		protected Pole pole = Pole.Positive;

		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
			InputGlyphs.RebuildGlyphs += UpdateGlyph;
			UpdateGlyph();
		}

		protected virtual void OnDisable()
		{
			InputGlyphs.RebuildGlyphs -= UpdateGlyph;
		}

		public void UpdateGlyph()
		{
			Glyph glyph = InputGlyphs.GetCurrentGlyph(actionId, pole, out AxisRange axisRange);
			SetGlyph(glyph, axisRange);
		}

		public abstract void SetGlyph(Glyph glyph, AxisRange axisRange);
	}
}
