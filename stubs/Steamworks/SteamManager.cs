// Stand-in for Steamworks.NET's SteamManager helper script (Steamworks): Steam stays off unless a test starts the stand-in.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	private static SteamManager instance;

	public static bool Initialized { get; private set; }

	/// <summary>Whether Steam is expected to be running (true only while the stand-in is started).</summary>
	public static bool ShouldInitialize { get; private set; }

	/// <summary>Stand-in (not Steamworks API): starts a pretend Steam session for a test, signed in as the given user.</summary>
	public static void StartStandIn(ulong steamId = 76561197960287930UL)
	{
		SteamAPI.ResetStandIn(steamId);
		Initialized = true;
		ShouldInitialize = true;
		if (instance == null)
		{
			GameObject managerObject = new GameObject("SteamManager");
			DontDestroyOnLoad(managerObject);
			instance = managerObject.AddComponent<SteamManager>();
		}
	}

	/// <summary>Stand-in (not Steamworks API): ends the pretend session and forgets what it kept.</summary>
	public static void StopStandIn()
	{
		Initialized = false;
		ShouldInitialize = false;
		SteamAPI.ResetStandIn(0);
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	private void Update()
	{
		if (Initialized)
		{
			SteamAPI.RunCallbacks();
		}
	}
}
