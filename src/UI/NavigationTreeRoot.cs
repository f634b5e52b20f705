/*
 * Tracks one active NavigationTreeNode and keeps that node and its chain of parents active.
 * SetActiveNode compares the new chain with the set it activated last time, deactivating nodes
 * that left and activating nodes that joined, while nodes in both sets are left alone. Return
 * moves to the parent, and a null node deactivates the whole tracked chain.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public class NavigationTreeRoot : MonoBehaviour
    {
        private readonly HashSet<NavigationTreeNode> currentSet = new HashSet<NavigationTreeNode>();
        private readonly HashSet<NavigationTreeNode> workingSet = new HashSet<NavigationTreeNode>();

        private NavigationTreeNode targetNode;

        public bool HasActiveNode => targetNode != null;

        public void Return()
        {
            if (targetNode == null)
            {
                return;
            }
            
            SetActiveNode(targetNode.Parent);
        }

        public void SetActiveNode(NavigationTreeNode treeNode)
        {
            targetNode = treeNode;
            workingSet.Clear();

            // The Contains check stops the walk if the parents loop back on themselves. Example:
            // moving from C (parent B, whose parent is A) to D with parent B builds {D, B, A}, so
            // only C is turned off and only D is turned on.
            for (var toAdd = treeNode; toAdd != null && !workingSet.Contains(toAdd); toAdd = toAdd.Parent)
            {
                workingSet.Add(toAdd);
            }

            foreach (NavigationTreeNode toDisable in currentSet.Where(node => !workingSet.Contains(node)))
            {
                toDisable.SetActive(false);
            }
            foreach (NavigationTreeNode toEnable in workingSet.Where(node => !currentSet.Contains(node)))
            {
                toEnable.SetActive(true);
            }

            currentSet.Clear();
            foreach (NavigationTreeNode node in workingSet)
            {
                currentSet.Add(node);
            }
        }
    }
}
