// Stand-in for Text Animator's TextAnimator (Febucci.UI): holds the text on its TMP_Text and how many characters are shown.
using System.Text.RegularExpressions;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;

namespace Febucci.UI
{
	public class TextAnimator : MonoBehaviour
	{
		private static readonly Regex Tags = new Regex("<[^>]*>|\\{[^}]*\\}");

		public float effectIntensityMultiplier = 1f;

		private TMP_Text text;
		private string characters = string.Empty;
		private bool behaviorsEnabled = true;

		/// <summary>The text component the animator writes to (on this object).</summary>
		public TMP_Text tmproText
		{
			get
			{
				if (text == null)
				{
					text = GetComponent<TMP_Text>();
				}
				return text;
			}
		}

		public bool allLettersShown => maxVisibleCharacters >= characters.Length;

		public CharacterData latestCharacterShown { get; private set; }

		/// <summary>How many of the text's characters (tags excluded) are shown.</summary>
		public int maxVisibleCharacters { get; private set; }

		public int charactersCount => characters.Length;

		/// <summary>Writes the text to the TMP_Text, hidden (for the typewriter) or all shown.</summary>
		public void SetText(string value, bool hideText)
		{
			value ??= string.Empty;
			if (tmproText != null)
			{
				tmproText.text = value;
			}
			characters = Tags.Replace(value, string.Empty);
			latestCharacterShown = default;
			maxVisibleCharacters = 0;
			if (!hideText)
			{
				ShowAllCharacters();
			}
		}

		public void EnableBehaviorsLocally(bool value)
		{
			behaviorsEnabled = value;
		}

		/// <summary>Shows one more character and returns it.</summary>
		internal char ShowNextCharacter()
		{
			if (allLettersShown)
			{
				return latestCharacterShown.character;
			}
			char next = characters[maxVisibleCharacters];
			maxVisibleCharacters++;
			latestCharacterShown = new CharacterData { character = next };
			return next;
		}

		internal void ShowAllCharacters()
		{
			maxVisibleCharacters = characters.Length;
			if (characters.Length > 0)
			{
				latestCharacterShown = new CharacterData { character = characters[characters.Length - 1] };
			}
		}
	}
}
