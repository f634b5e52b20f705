/*
 * Empty mixer behaviour; each clip's behaviour handles its own video and fading.
 */
using UnityEngine.Playables;

namespace ObraNex.ENA4.UI
{

public class ScreenSpaceVideoMixer : PlayableBehaviour
{
}
}
