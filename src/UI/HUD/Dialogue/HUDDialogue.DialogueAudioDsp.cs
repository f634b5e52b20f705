namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	using System.Collections;
	using FMOD;
	using FMOD.Studio;

	public partial class HUDDialogue
	{
		private partial class DialogueAudio
		{
			/// <summary>
			/// Waits a frame at a time until the voiceover's channel group exists, then keeps the
			/// group's first DSP, with output metering on, as the voiceover DSP that
			/// IsCharacterTalking reads. A voiceover that ends or is replaced first leaves none.
			/// </summary>
			private IEnumerator GetVoiceoverDspWhenReady(EventInstance eventInstance)
			{
				hasVoiceoverDsp = false;
				ChannelGroup channelGroup;
				while (eventInstance.getChannelGroup(out channelGroup) != RESULT.OK)
				{
					if (!eventInstance.isValid())
					{
						yield break;
					}
					yield return null;
				}

				if (eventInstance.handle != voiceoverEventInstance.handle || channelGroup.getDSP(0, out DSP dsp) != RESULT.OK)
				{
					yield break;
				}

				dsp.setMeteringEnabled(false, true);
				voiceoverDsp = dsp;
				hasVoiceoverDsp = true;
			}
		}
	}
}
