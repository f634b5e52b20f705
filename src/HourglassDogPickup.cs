/*
 * Shows a collectable dog that disappears once its collectable key is recorded in the meta save,
 * and gives it a per-save idle animation. On Start it sets the animator's DogAnim integer, either
 * from the serialized override or from the save randomizer, and hides the object if the key is
 * already collected. Interacting plays the attached timeline cutscene, then marks the key as found
 * and writes the meta save. Any later trigger sees the key as collected and returns before playing
 * the cutscene again.
 */
using FMOD.Studio;
using FMODUnity;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(TimelineCinematic))]
    public class HourglassDogPickup : Interactable
    {
        [BoxGroup("Other")]
        [SerializeField] private int animationOverride = -1;
        
        [BoxGroup("Identifier")]
        [SerializeField, Dropdown(nameof(KeyDropdown))] private string saveKey = null;
        
        [BoxGroup("Components")]
        [SerializeField, Required] private GameObject dog = null;
        
        [BoxGroup("Components")]
        [SerializeField, Required] private Transform lookAt = null;

        private static readonly int AnimIntDogAnim = Animator.StringToHash("DogAnim");
        private static readonly int AnimTriggerPickUp = Animator.StringToHash("PickUp");
        
        private Animator animator = null;

        private EventInstance disappearEvent = default;

        private TimelineCinematic timelineCinematic = null;
        
        private bool HasCollected => MetaSaveFile.Current.HasCollectable(saveKey);

        private DropdownList<string> KeyDropdown => CollectableLookup.dropdownList;

        protected override void Start()
        {
            base.Start();
            timelineCinematic = GetComponent<TimelineCinematic>();
            animator = dog.GetComponent<Animator>();
            
            int animIndex = (animationOverride == -1) 
                ? SaveRandomizer.GetArrayIndex(SaveFile.CurrentSave.SaveHash, saveKey, 5) : animationOverride;
            
            animator.SetInteger(AnimIntDogAnim, animIndex); 
            gameObject.SetActive(!HasCollected);
        }

        protected override void OnTrigger()
        {
            base.OnTrigger();

            if (HasCollected)
            {
                return;
            }

            timelineCinematic.PlayCutscene();
            MetaSaveFile.Current.SetCollectableFound(saveKey, true);
            MetaSaveFile.WriteSave();
        }

        public void WriteSave()
        {
            
        }
    }
}
