// Stand-in for Unity's player loop phases (UnityEngine.PlayerLoop): a marker type so the namespace exists; EngineHost runs the frames.
namespace UnityEngine.PlayerLoop
{
	public struct Initialization
	{
	}
}
