// Stand-in for Text Animator's core types (Febucci.UI.Core, Febucci.UI.Effects): character data, events, the effects database.
using System;
using UnityEngine.Events;

namespace Febucci.UI.Core
{
	public struct CharacterData
	{
		public char character;
	}

	[Serializable]
	public class CharacterEvent : UnityEvent<char>
	{
	}

	public static class TAnimBuilder
	{
		/// <summary>Loads the built-in effects; nothing to load here.</summary>
		public static void InitializeGlobalDatabase()
		{
		}
	}
}

namespace Febucci.UI.Effects
{
	/// <summary>Base of the text effects; effects are not drawn here.</summary>
	public abstract class EffectsBase
	{
	}
}
