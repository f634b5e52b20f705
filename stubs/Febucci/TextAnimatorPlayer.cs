// Stand-in for Text Animator's typewriter (Febucci.UI): shows a text one character per step of the host loop's time.
using Febucci.UI.Core;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
	/// <summary>
	/// ShowText writes the text hidden on the TextAnimator of this object, then each frame shows the
	/// characters whose wait has passed: waitForNormalChars after a letter, waitMiddle after , ; :
	/// and waitLong after . ! ? (scaled time). Raises onTypewriterStart, onCharacterVisible per
	/// character and onTextShowed at the end. SkipTypewriter shows the rest at once.
	/// </summary>
	public class TextAnimatorPlayer : MonoBehaviour
	{
		public bool useTypeWriter = true;
		public float waitForNormalChars = 0.03f;
		public float waitMiddle = 0.2f;
		public float waitLong = 0.6f;
		public UnityEvent onTextShowed = new UnityEvent();
		public UnityEvent onTypewriterStart = new UnityEvent();
		public CharacterEvent onCharacterVisible = new CharacterEvent();

		private TextAnimator animator;
		private bool typing;
		private float wait;

		public TextAnimator textAnimator
		{
			get
			{
				if (animator == null)
				{
					animator = GetComponent<TextAnimator>();
				}
				return animator;
			}
		}

		public void ShowText(string text)
		{
			typing = false;
			if (textAnimator == null)
			{
				Debug.LogWarning($"TextAnimatorPlayer on {name} has no TextAnimator.");
				return;
			}
			textAnimator.SetText(text, useTypeWriter);
			if (!useTypeWriter || textAnimator.allLettersShown)
			{
				onTextShowed?.Invoke();
				return;
			}
			StartShowingText();
		}

		/// <summary>Starts (or resumes) typing the characters still hidden.</summary>
		public void StartShowingText(bool restart = false)
		{
			if (textAnimator == null || textAnimator.allLettersShown)
			{
				return;
			}
			typing = true;
			wait = 0f;
			onTypewriterStart?.Invoke();
		}

		public void SkipTypewriter()
		{
			typing = false;
			if (textAnimator == null || textAnimator.allLettersShown)
			{
				return;
			}
			textAnimator.ShowAllCharacters();
			onTextShowed?.Invoke();
		}

		private void Update()
		{
			if (!typing)
			{
				return;
			}
			wait -= Time.deltaTime;
			while (typing && wait <= 0f)
			{
				char shown = textAnimator.ShowNextCharacter();
				onCharacterVisible?.Invoke(shown);
				if (textAnimator.allLettersShown)
				{
					typing = false;
					onTextShowed?.Invoke();
					return;
				}
				wait += WaitAfter(shown);
			}
		}

		private float WaitAfter(char character)
		{
			switch (character)
			{
				case '.':
				case '!':
				case '?':
					return waitLong;
				case ',':
				case ';':
				case ':':
					return waitMiddle;
				default:
					return waitForNormalChars;
			}
		}
	}
}
