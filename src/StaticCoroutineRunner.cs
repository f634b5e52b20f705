/*
 * Gives code without a MonoBehaviour of its own somewhere to run coroutines. It creates one
 * GameObject on first use and keeps it across scene loads.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class StaticCoroutineRunner : MonoBehaviour
	{
		private static StaticCoroutineRunner instance;
		
		private static void EnsureInstance()
		{
			// Unity's object truthiness also treats a destroyed runner as missing, so a fresh one
			// is created.
			if (instance) return;
			
			var runnerObject = new GameObject("Static Coroutine Runner");
			DontDestroyOnLoad(runnerObject);
			instance = runnerObject.AddComponent<StaticCoroutineRunner>();
		}

		public static void StartCoroutineOnInstance(IEnumerator enumerator)
		{
			EnsureInstance();
			instance.StartCoroutine(enumerator);
		}
	}
}
