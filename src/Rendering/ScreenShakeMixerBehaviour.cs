/*
 * A Timeline mixer that merges its screen shake clips into one global shake source. Its Values
 * object is registered when the graph starts and removed when it stops. Each frame it is reset and
 * refilled with the position and angle of every input, weighted by the clip blend weight and the
 * distance falloff, and then the global totals are recalculated.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Rendering
{
    public class ScreenShakeMixerBehaviour : PlayableBehaviour
    {
        private readonly GlobalScreenShake.Values values = new GlobalScreenShake.Values();

        public override void OnGraphStart(Playable playable)
        {
            GlobalScreenShake.AddSource(values);
        }

        public override void OnGraphStop(Playable playable)
        {
            GlobalScreenShake.RemoveSource(values);
        }

        public override void ProcessFrame(Playable playable, FrameData frameData, object playerData)
        {
            int inputCount = playable.GetInputCount();
            // Resetting first keeps the previous frame's sums out of this frame's totals.
            values.Reset();

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<ScreenShakePlayableBehaviour> inputPlayable =
                    (ScriptPlayable<ScreenShakePlayableBehaviour>)playable.GetInput(i);
                ScreenShakePlayableBehaviour input = inputPlayable.GetBehaviour();
                // Progress is the clip's local time divided by its duration; for example, 0.5 s
                // into a 2 s clip gives 0.25.
                float progress = (float)(inputPlayable.GetTime() / inputPlayable.GetDuration());

                float falloffScalar = 1.0f;
                // Falloff needs all three references; if any is missing, the clip plays at full
                // strength.
                if (input.falloffObject != null && input.falloffCurve != null && input.cinemachineBrain != null)
                {
                    falloffScalar = input.falloffCurve.Evaluate(Vector3.Distance(
                        input.cinemachineBrain.transform.position, input.falloffObject.position));
                }

                values.position +=
                    input.screenShakeParams.EvaluatePosition(progress) * inputWeight * falloffScalar;
                values.angle += input.screenShakeParams.EvaluateAngle(progress) * inputWeight * falloffScalar;
            }

            // Needed because the values were changed in place, and the global totals do not update
            // until recalculated.
            GlobalScreenShake.Recalculate();
        }
    }
}
