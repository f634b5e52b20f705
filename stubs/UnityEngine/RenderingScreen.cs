// Stand-in for Unity's camera, screen, cursor and display settings (UnityEngine): they keep what is set; the screen is 1920x1080.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		// The first enabled camera tagged "MainCamera", as Unity finds it.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in Object.FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public struct DisplayInfo
	{
		public int width;
		public int height;
		public string name;
	}

	public enum FullScreenMode
	{
		FullScreenWindow = 1,
		Windowed = 3
	}

	public static class Screen
	{
		private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width => current.width;
		public static int height => current.height;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 }
		};

		public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = 1920, height = 1080, name = "Display" };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			// The new size shows at once in Screen.width and Screen.height, whereas Unity applies
			// a resolution change only when the current frame ends.
			current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
			fullScreenMode = fullscreenMode;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// This stub returns a fixed text, whereas Unity gives an identifier for the device.
		/// </summary>
		public static string deviceUniqueIdentifier => "n/a";
		public static string deviceName => Environment.MachineName;
	}

	// Editor drawing: nothing is drawn.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true)
		{
		}

		public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
		{
		}
	}
}
