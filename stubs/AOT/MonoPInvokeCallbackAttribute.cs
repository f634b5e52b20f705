// Stand-in for AOT.MonoPInvokeCallbackAttribute (Unity IL2CPP): marks native callbacks, does nothing here.
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type)
		{
		}
	}
}
