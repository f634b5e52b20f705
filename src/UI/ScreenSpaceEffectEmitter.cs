/*
 * Lets scene events address a list of effect templates by index. Each action gets the manager's
 * instance for that template and calls the matching ScreenSpaceEffect method. A bad index or empty
 * slot logs an error and the action does nothing.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [AddComponentMenu("ENA/ Emitters/Screen Space Effect Emitter")]
    public class ScreenSpaceEffectEmitter : MonoBehaviour
    {
        public GameObject[] screenEffectTemplates = new GameObject[0];

        public ScreenSpaceEffect GetScreenEffect(int index)
        {
            // Bounds and null are checked before indexing, so a wrong index from an inspector
            // event cannot throw, and a null template never reaches the manager's dictionary
            // lookup.
            if (index < 0 || index >= screenEffectTemplates.Length || screenEffectTemplates[index] == null)
            {
                Debug.LogError($"Index out of range for screen space effect emitter.", this);
                return null;
            }

            return ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffectTemplates[index]);
        }

        public void PlayEffect(int index)
        {
            ScreenSpaceEffect screenEffect = GetScreenEffect(index);

            if (screenEffect != null)
                screenEffect.Play();
        }

        public void RestartEffect(int index)
        {
            ScreenSpaceEffect screenEffect = GetScreenEffect(index);

            if (screenEffect != null)
                screenEffect.Restart();
        }

        public void PauseEffect(int index)
        {
            ScreenSpaceEffect screenEffect = GetScreenEffect(index);

            if (screenEffect != null)
                screenEffect.Pause();
        }

        public void StopEffect(int index)
        {
            ScreenSpaceEffect screenEffect = GetScreenEffect(index);

            if (screenEffect != null)
                screenEffect.Stop();
        }
    }
}
