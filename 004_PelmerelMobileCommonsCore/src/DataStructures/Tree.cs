/*
 * Keeps a hierarchy of TreeItems under a hidden root, plus a flat, row-numbered list of the items
 * currently shown. UpdateVisibleItems first clears every Row. It then walks the root's children
 * depth-first, descending only into expanded items, and numbers and collects each item it reaches
 * in order. SetItemExpanded and EnsureItemIsVisible rebuild that list, but Add does not. After
 * adding items, UpdateVisibleItems has to be called before VisibleItems or Row reflect them.
 */
using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.Commons.Core.DataStructures
{
    public class Tree
    {
        public TreeItem RootItem { get; private set; }

        public List<TreeItem> VisibleItems { get; private set; }

        public TreeItem SelectedItem { get; set; }

        public Tree()
        {
            // The root item is never put in VisibleItems and its own Expanded flag is never
            // consulted, so its direct children are always listed.
            RootItem = new TreeItem(this);

            UpdateVisibleItems();
        }

        public void Add(TreeItem item)
        {
            RootItem.Add(item);
        }

        public void SetItemExpanded(TreeItem item, bool expanded)
        {
            item.Expanded = expanded;
            UpdateVisibleItems();
        }

        /// <summary>
        /// Ensures the item (<paramref name="item"/>) is visible by expanding any ancestors 
        /// on the path between the root item and the specified <paramref name="item"/>.
        /// </summary>
        /// <param name="item">Item.</param>
        public void EnsureItemIsVisible(TreeItem item, out bool changed)
        {
            var path = item;
            
            changed = false;

            // Walks from the item up to the root, expanding every ancestor (the hidden root too)
            // but not the item itself. changed becomes true if any ancestor was collapsed, and
            // only then is the list rebuilt.
            while (path != null)
            {
                if (path != item)
                {
                    changed |= path.Expanded == false;
                    path.Expanded = true;
                }

                path = path.Parent;
            }

            if (changed)
                UpdateVisibleItems();
        }

        public void UpdateVisibleItems()
        {
            ClearVisibleIndex();

            var visibles = new List<TreeItem>();

            // Example: root children A (expanded, with children A1 and A2) and B (collapsed, with
            // child B1) give rows A=0, A1=1, A2=2 and B=3, while B1's Row stays null.
            foreach (var treeItem in RootItem.Children)
                FlattenTree(treeItem, visibles, item => item.Expanded);

            VisibleItems = visibles;
        }

        private static void FlattenTree(TreeItem root, ICollection<TreeItem> target, Func<TreeItem, bool> addChildren)
        {
            root.TraverseTree(
                item =>
                {
                    item.Row = target.Count;

                    target.Add(item);
                }, addChildren);
        }

        private void ClearVisibleIndex()
        {
            RootItem.TraverseTree(
                item => item.Row = null,
                item => true /* always traverse whole tree to remove all visibility indexes */
            );
        }

        /// <summary>
        /// Depth-first preorder search that tests the given item before its children and ignores
        /// expansion. It returns the first match, or null.
        /// </summary>
        public TreeItem FindItem(TreeItem root, Func<TreeItem, bool> predicate)
        {
            if (predicate(root))
            {
                return root;
            }

            foreach (var child in root.Children)
            {
                var childResult = FindItem(child, predicate);

                if (childResult != null)
                {
                    return childResult;
                }
            }

            return null;
        }
    }
}
