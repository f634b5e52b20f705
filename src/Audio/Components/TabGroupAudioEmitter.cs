/*
 * Plays a one-shot FMOD event each time the TabGroup on this object reports an item index change.
 * When onlyPlayOnNewIndex is set, a report that repeats the last index is ignored.
 */
using FMODUnity;
using LMirman.Utilities.UI;
using UnityEngine;

namespace ObraNex.ENA4.Audio.Components
{
    [RequireComponent(typeof(TabGroup))]
    public class TabGroupAudioEmitter : MonoBehaviour
    {
        [SerializeField]
        private EventReference itemChangedEventRef;

        [Header("Options")]
        [SerializeField]
        [Tooltip(
            "When true only play the audio event when the index of an item has changed to a new value. When false the event will play even if the current item is opened"
        )]
        private bool onlyPlayOnNewIndex = true;

        private TabGroup tabGroup;

        /// <summary>
        /// Starts at -1, so any first reported index other than -1 plays.
        /// </summary>
        private int lastItemIndex = -1;

        private void Awake()
        {
            tabGroup = GetComponent<TabGroup>();
            tabGroup.ItemIndexChanged += TabGroupOnItemIndexChanged;
        }

        private void TabGroupOnItemIndexChanged(int newIndex)
        {
            if (onlyPlayOnNewIndex && newIndex == lastItemIndex)
            {
                return;
            }

            // Updated even while the flag is off, so turning the flag on later compares against
            // the latest index.
            lastItemIndex = newIndex;
            AudioEvent.PlayOneShotIfDefined(itemChangedEventRef);
        }
    }
}
