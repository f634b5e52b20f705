/*
 * Holds a node's parent for back navigation and lets NavigationTreeRoot show or hide the node.
 * Parent starts as defaultParent in Awake, SetParent overrides it so Return leads elsewhere, and
 * ResetParent restores it.
 */
using UnityEngine;
using JetBrains.Annotations;
using NaughtyAttributes;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public class NavigationTreeNode : MonoBehaviour
    {
        [SerializeField, Required]
        private NavigationTreeRoot root;

        [SerializeField]
        private NavigationTreeNode defaultParent;
        public NavigationTreeNode Parent { get; private set; }

        private void Awake()
        {
            Parent = defaultParent;
        }

        public void ResetParent()
        {
            Parent = defaultParent;
        }

        public void SetParent(NavigationTreeNode parentNode)
        {
            Parent = parentNode;
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }
    }
}
