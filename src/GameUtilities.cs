/*
 * Extension that calls each delegate in an invocation list on its own, logging any exception so
 * that one failing handler does not stop the later ones.
 */
using System;

namespace ObraNex.ENA4
{
	public static class GameUtilities
	{
		public static void SafelyInvoke(this MulticastDelegate multicastDelegate, params object[] args)
		{
			foreach (var invocation in multicastDelegate.GetInvocationList())
			{
				try
				{
					// Exceptions raised by the handler arrive wrapped in a
					// TargetInvocationException, because the call goes through DynamicInvoke.
					invocation.DynamicInvoke(args);
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);    
				}
			}
		}
	}
}
