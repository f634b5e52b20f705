/*
 * A base Timeline clip asset that builds one behaviour per clip. The behaviour gets the shake
 * parameters and falloff curve, plus the brain and falloff object resolved from their exposed
 * references through the graph's resolver. The mixer later measures the distance between those two
 * transforms.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Rendering
{
    public abstract class ScreenShakePlayableAsset : PlayableAsset
    {
        public ExposedReference<CinemachineBrain> falloffBrain;
        public ExposedReference<Transform> falloffObject;
        public AnimationCurve falloffCurve;

        public abstract ScreenShakeParams ShakeParams { get; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<ScreenShakePlayableBehaviour> playable =
                ScriptPlayable<ScreenShakePlayableBehaviour>.Create(graph);
            ScreenShakePlayableBehaviour behaviour = playable.GetBehaviour();
            behaviour.screenShakeParams = ShakeParams;
            // If either reference is left unset, the mixer applies the clip at full strength.
            behaviour.falloffObject = falloffObject.Resolve(graph.GetResolver());
            behaviour.cinemachineBrain = falloffBrain.Resolve(graph.GetResolver());
            behaviour.falloffCurve = falloffCurve;

            return playable;
        }
    }
}
