/*
 * Asset holding the ordered list of supporter collections. A collection's position in this list is
 * the index the menu uses to load and select it.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Supporter Content/Collection Set", order = 1000)]
    public class SupporterContentCollectionSet : ScriptableObject
    {
        [BoxGroup("Collections")]
        [SerializeField]
        private List<SupporterContentCollection> collections = new List<SupporterContentCollection>();

        public List<SupporterContentCollection> Collections => collections;
    }
}
