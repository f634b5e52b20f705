// Stand-in for UnityEngine.Assertions (UnityEngine): the namespace the game imports; none of its checks is called.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
	}
}
