/*
 * A node of a Tree that holds its parent, owning tree, child list, expansion flag, attached model
 * object and its Row in the owner's visible list. HasChildren and ChildrenAvailable mark three
 * states: no children (false, false), children known but not loaded (true, false) and children
 * loaded (true, true). In the not-loaded state the item may hold one placeholder child from
 * SetWaitingChild. Counting, traversal and ancestor lookups walk Parent links or Children on
 * demand, so nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.Commons.Core.DataStructures
{
    public class TreeItem
    {
        public TreeItem Parent { get; set; }

        public bool HasChildren { get; private set; }

        public bool ChildrenAvailable { get; private set; }

        public List<TreeItem> Children { get; private set; }

        public bool Expanded { get; set; }

        public object ModelObject { get; set; }

        /// <summary>
        /// Row where item is located in tree flatten by previous expansion of each item.
        /// 
        /// If value is null, the item is not expanded and therefore not visible.
        /// </summary>
        /// <value>The row.</value>
        public int? Row { get; set; }

        public bool IsSelected
        {
            get
            {
                return OwnerTree.SelectedItem == this;
            }
        }

        /// <summary>
        /// This is also true in the not-loaded state, so an item can be expanded before its
        /// children arrive.
        /// </summary>
        public bool CanChangeExpansion
        {
            get
            {
                return HasChildren;
            }
        }

        public Tree OwnerTree { get; private set; }

        public TreeItem(Tree ownerTree)
        {
            if (ownerTree == null)
            {
                throw new ArgumentException("ownerTree");
            }

            HasChildren = false;
            ChildrenAvailable = false;
            Children = new List<TreeItem>();
            Expanded = false;
            OwnerTree = ownerTree;
        }

        /// <summary>
        /// The existing Children list stays in place; only the flags change.
        /// </summary>
        public void SetChildrenPresentButNotAvailable()
        {
            HasChildren = true;
            ChildrenAvailable = false;
        }

        /// <summary>
        /// Also points the child's Parent and OwnerTree at this item; the owning tree's visible
        /// list is not rebuilt.
        /// </summary>
        public void Add(TreeItem child)
        {
            HasChildren = true;
            ChildrenAvailable = true;

            Children.Add(child);

            child.Parent = this;
            child.OwnerTree = OwnerTree;
        }

        public void SetChildren(IEnumerable<TreeItem> children)
        {
            // An empty sequence returns the item to the no-children state. Otherwise the items are
            // copied into a new list and each one is linked to this item.
            if (children.Any())
            {
                Children = new List<TreeItem>(children);
                HasChildren = true;
                ChildrenAvailable = true;

                foreach (var child in Children)
                {
                    child.Parent = this;
                    child.OwnerTree = OwnerTree;
                }
            }
            else
            {
                Children = new List<TreeItem>();
                HasChildren = false;
                ChildrenAvailable = false;
            }
        }

        public void SetWaitingChild(TreeItem child)
        {
            Children = new List<TreeItem>();
            Children.Add(child);
            HasChildren = true;
            ChildrenAvailable = false;

            child.Parent = this;
            child.OwnerTree = OwnerTree;
        }

        /// <summary>
        /// Counts Parent links up to the top, so the tree's root is level 0 and its direct children
        /// are level 1.
        /// </summary>
        public int Level
        {
            get
            {
                var levels = 0;
                var path = this;

                while (path.Parent != null)
                {
                    path = path.Parent;
                    levels++;
                }

                return levels;
            }
        }

        public int VisibleDescendantAndSelfCount
        {
            get
            {
                return 1 + VisibleDescendantsCount;
            }
        }

        /// <summary>
        /// Example: an expanded item with a collapsed child holding three items and an expanded
        /// child holding one gives (1+0)+(1+1) = 3.
        /// </summary>
        public int VisibleDescendantsCount
        {
            get
            {
                if (!Expanded)
                {
                    return 0;
                }

                return Children.Sum(child => child.VisibleDescendantAndSelfCount);
            }
        }

        /// <summary>
        /// Preorder walk: itemAction runs on an item before traverseChildren decides whether to
        /// descend into that item's children.
        /// </summary>
        public void TraverseTree(Action<TreeItem> itemAction, Func<TreeItem, bool> traverseChildren)
        {
            itemAction(this);

            if (traverseChildren(this))
                foreach (var child in Children)
                    child.TraverseTree(itemAction, traverseChildren);
        }

        /// <summary>
        /// A collapsed item yields nothing, because the traversal does not descend past it.
        /// </summary>
        public IEnumerable<TreeItem> GetVisibleDescendants()
        {
            var visibles = new List<TreeItem>();

            TraverseTree(item =>
            {
                visibles.Add(item);
            },
            item => item.Expanded);

            return visibles.Skip(1 /* Don't add this to the result */);
        }

        public TreeItem GetParentAtLevel(int level)
        {
            // Level 0 is never returned, so the root cannot be requested. A level at or above the
            // item's own level also gives null.
            if (level <= 0 || level >= Level || Parent == null)
            {
                return null;
            }

            var parent = Parent;

            while (parent != null && parent.Level > level)
            {
                parent = parent.Parent;
            }

            return parent?.Level == level ? parent : null;
        }
    }
}
