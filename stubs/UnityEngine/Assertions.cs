// Stand-in for UnityEngine.Assertions (UnityEngine): checks that throw AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
		{
		}
	}

	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
			{
				throw new AssertionException("Value was False", message);
			}
		}

		public static void IsFalse(bool condition, string message = null)
		{
			if (condition)
			{
				throw new AssertionException("Value was True", message);
			}
		}

		public static void IsNull(object value, string message = null)
		{
			if (!IsNullObject(value))
			{
				throw new AssertionException("Value was not Null", message);
			}
		}

		public static void IsNotNull(object value, string message = null)
		{
			if (IsNullObject(value))
			{
				throw new AssertionException("Value was Null", message);
			}
		}

		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
			{
				throw new AssertionException("Values are not equal. Expected: " + expected + " == " + actual, message);
			}
		}

		public static void AreNotEqual<T>(T expected, T actual, string message = null)
		{
			if (EqualityComparer<T>.Default.Equals(expected, actual))
			{
				throw new AssertionException("Values are equal. Expected: " + expected + " != " + actual, message);
			}
		}

		private static bool IsNullObject(object value)
		{
			if (value is Object unityObject)
			{
				return unityObject == null;
			}
			return value == null;
		}
	}
}
