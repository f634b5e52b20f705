// Stand-in for Application and Debug (UnityEngine): paths, quit, platform facts and console logging.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Unity's LogType also has Assert, with value 1, which has no member here.
	/// </summary>
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event Action quitting;
		public static event Action<bool> focusChanged;
		public static event LogCallback logMessageReceived;

		public static bool isPlaying => true;

		public static bool isEditor => false;

		public static bool isFocused { get; private set; } = true;

		public static int targetFrameRate { get; set; } = -1;

		public static string version { get; set; } = "1.0.0";

		public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Path.GetTempPath(), "game-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit()
		{
			Quit(0);
		}

		/// <summary>
		/// exitCode is ignored here, whereas Unity passes it to the exiting process.
		/// </summary>
		public static void Quit(int exitCode)
		{
			EngineHost.SendApplicationQuit();
			quitting?.Invoke();
			EngineHost.Running = false;
		}

		/// <summary>
		/// Only logs the URL, whereas Unity opens it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log($"[Application.OpenURL] {url}");
		}

		internal static void SetFocus(bool focused)
		{
			isFocused = focused;
			focusChanged?.Invoke(focused);
		}

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(message, stackTrace, type);
		}
	}

	public static class Debug
	{
		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		private static void Write(string text, LogType type, string stackTrace = "")
		{
			if (type == LogType.Log)
			{
				Console.Out.WriteLine(text);
			}
			else if (type == LogType.Warning)
			{
				Console.Out.WriteLine("Warning: " + text);
			}
			else
			{
				Console.Error.WriteLine((type == LogType.Exception ? "Exception: " : "Error: ") + text);
			}
			Application.RaiseLog(text, stackTrace, type);
		}

		public static void Log(object message)
		{
			Write(Text(message), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception == null ? "Null" : exception.ToString(), LogType.Exception, exception?.StackTrace ?? string.Empty);
		}
	}
}
