// Stand-in for TextMesh Pro (TMPro): text components that keep their text and style, estimate their size; input field and dropdown raise their events.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
	}

	/// <summary>
	/// Holds no font data; the size estimates in TMP_Text read only the font size, never the font.
	/// </summary>
	public class TMP_FontAsset : TMP_Asset
	{
	}

	public enum HorizontalAlignmentOptions
	{
		Left = 1,
		Center = 2
	}

	public enum VerticalAlignmentOptions
	{
		Top = 256,
		Middle = 512
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		private static readonly Regex Tags = new Regex("<[^>]*>");

		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected float m_fontSizeMin = 18;
		[SerializeField] protected float m_fontSizeMax = 72;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected float m_lineSpacing;
		[SerializeField] protected Vector4 m_margin;
		[SerializeField] protected HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
		[SerializeField] protected VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;

		public virtual string text
		{
			get => m_text;
			set => m_text = value ?? string.Empty;
		}

		public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

		public TMP_FontAsset font
		{
			get => m_fontAsset;
			set => m_fontAsset = value;
		}

		public float fontSize
		{
			get => m_fontSize;
			set => m_fontSize = value;
		}

		public float fontSizeMin
		{
			get => m_fontSizeMin;
			set => m_fontSizeMin = value;
		}

		public float fontSizeMax
		{
			get => m_fontSizeMax;
			set => m_fontSizeMax = value;
		}

		public bool enableAutoSizing
		{
			get => m_enableAutoSizing;
			set => m_enableAutoSizing = value;
		}

		public float lineSpacing
		{
			get => m_lineSpacing;
			set => m_lineSpacing = value;
		}

		public Vector4 margin
		{
			get => m_margin;
			set => m_margin = value;
		}

		public HorizontalAlignmentOptions horizontalAlignment
		{
			get => m_HorizontalAlignment;
			set => m_HorizontalAlignment = value;
		}

		public VerticalAlignmentOptions verticalAlignment
		{
			get => m_VerticalAlignment;
			set => m_VerticalAlignment = value;
		}

		public float preferredWidth => GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity).x;

		public float preferredHeight => GetPreferredValues(m_text, RectWidth(), float.PositiveInfinity).y;

		public Vector2 GetPreferredValues(string value) => GetPreferredValues(value, float.PositiveInfinity, float.PositiveInfinity);

		public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);

		/// <summary>
		/// A plain estimate (no font is read): each character is half the font size wide, a line is
		/// 1.2 font sizes high plus the line spacing; lines wrap at the given width; margins are added.
		/// </summary>
		public Vector2 GetPreferredValues(string value, float width, float height)
		{
			float charWidth = m_fontSize * 0.5f;
			float lineHeight = m_fontSize * 1.2f + m_lineSpacing * m_fontSize / 100f;
			float innerWidth = width - m_margin.x - m_margin.z;
			float widest = 0;
			int lines = 0;
			foreach (string line in Tags.Replace(value ?? string.Empty, string.Empty).Split('\n'))
			{
				float lineWidth = line.Length * charWidth;
				int wrapped = innerWidth > 0 && lineWidth > innerWidth ? Mathf.CeilToInt(lineWidth / innerWidth) : 1;
				widest = Mathf.Max(widest, wrapped > 1 ? innerWidth : lineWidth);
				lines += wrapped;
			}
			return new Vector2(widest + m_margin.x + m_margin.z, lines * lineHeight + m_margin.y + m_margin.w);
		}

		private float RectWidth()
		{
			RectTransform rect = rectTransform;
			return rect != null && rect.rect.width > 0 ? rect.rect.width : float.PositiveInfinity;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		/// <summary>A change shows in the text component and raises onValueChanged.</summary>
		public string text
		{
			get => m_Text;
			set => SetText(value, true);
		}

		public void SetTextWithoutNotify(string input) => SetText(input, false);

		protected void SetText(string value, bool sendCallback)
		{
			value ??= string.Empty;
			if (m_Text == value)
			{
				return;
			}
			m_Text = value;
			if (m_TextComponent != null)
			{
				m_TextComponent.text = value;
			}
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(value);
			}
		}
	}

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text
			{
				get => m_Text;
				set => m_Text = value;
			}

			public Sprite image
			{
				get => m_Image;
				set => m_Image = value;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] private TMP_Text m_CaptionText;
		[SerializeField] private Image m_CaptionImage;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public TMP_Text captionText
		{
			get => m_CaptionText;
			set => m_CaptionText = value;
		}

		public List<OptionData> options
		{
			get => m_Options;
			set
			{
				m_Options = value ?? new List<OptionData>();
				RefreshShownValue();
			}
		}

		/// <summary>Clamped to the options; a change raises onValueChanged.</summary>
		public int value
		{
			get => m_Value;
			set => SetValue(value, true);
		}

		public DropdownEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public void SetValueWithoutNotify(int input) => SetValue(input, false);

		private void SetValue(int input, bool sendCallback)
		{
			if (input == m_Value || m_Options.Count == 0)
			{
				return;
			}
			m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
			RefreshShownValue();
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		/// <summary>Shows the chosen option's text and image in the caption.</summary>
		public void RefreshShownValue()
		{
			OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (m_CaptionText != null)
			{
				m_CaptionText.text = data?.text ?? string.Empty;
			}
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data?.image;
				m_CaptionImage.enabled = m_CaptionImage.sprite != null;
			}
		}

		protected override void Start()
		{
			base.Start();
			RefreshShownValue();
		}

		/// <summary>
		/// Only an empty GameObject under the root canvas; TMP_Dropdown builds a blocker with a
		/// Canvas, GraphicRaycaster, Image and Button that closes the list when clicked.
		/// </summary>
		protected virtual GameObject CreateBlocker(Canvas rootCanvas)
		{
			var blocker = new GameObject("Blocker");
			if (rootCanvas != null)
			{
				blocker.transform.SetParent(rootCanvas.transform, false);
			}
			return blocker;
		}

		protected virtual void DestroyBlocker(GameObject blocker)
		{
			Destroy(blocker);
		}
	}
}
