using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CysaTor.Collections
{
    /// <summary>
    /// Represents a type that defines a node of a tree.
    /// </summary>
    /// <typeparam name="TNode">The type of node in the tree.</typeparam>
    public abstract class TreeNodeBase<TNode> where TNode : TreeNodeBase<TNode>
    {
        /// <summary>
        /// Initializes a new instance of the <c>TreeNodeBase</c> class.
        /// </summary>
        protected TreeNodeBase()
        {
            // The tree reacts to these events to keep each child's Parent in step with the
            // Children collection.
            Children = new ObservableCollection<TNode>();
            Children.CollectionChanging += Children_CollectionChanging;
            Children.CollectionChanged += Children_CollectionChanged;
        }

        TNode parent;

        /// <summary>
        /// Occurs before the parent node changes.
        /// </summary>
        public event EventHandler ParentChanging;

        /// <summary>
        /// Occurs after the parent node changes.
        /// </summary>
        public event EventHandler ParentChanged;

        /// <summary>
        /// Gets the instance of type <c>TNode</c> which derives <c>TreeNodeBase&lt;TNode&gt;</c>.
        /// </summary>
        protected abstract TNode This { get; }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        public TNode Parent
        {
            get
            {
                return parent;
            }
            private set
            {
                // Compared by reference; setting the same parent again raises no events.
                if (value != parent)
                {
                    // The override hook runs before the event, both before and after the change.
                    ParentChangingImpl();
                    OnParentChanging(EventArgs.Empty);

                    parent = value;

                    ParentChangedImpl();
                    OnParentChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets a collection of child nodes.
        /// </summary>
        public ObservableCollection<TNode> Children { get; private set; }

        /// <summary>
        /// Gets the root node.
        /// </summary>
        /// <remarks>
        /// <para>Root node is defined as the topmost node in upper hierarchy,
        /// so that this node returns a node with parent set to <c>null</c>.</para>
        /// </remarks>
        public TNode Root
        {
            get
            {
                TNode root = This;
                // Walks up the parent links; a node with no parent is its own root.
                for (TNode current = parent; current != null; current = current.parent)
                {
                    root = current;
                }
                return root;
            }
        }

        /// <summary>
        /// Gets a preceding sibling node.
        /// </summary>
        public TNode PreviousSibling
        {
            get
            {
                return GetSiblingByIndex(-1);
            }
        }

        /// <summary>
        /// Gets a following sibling node.
        /// </summary>
        public TNode NextSibling
        {
            get
            {
                return GetSiblingByIndex(1);
            }
        }

        /// <summary>
        /// Gets a preceding node in pre-order, which ancestor nodes contain passed node in descendants.
        /// </summary>
        public TNode Previous
        {
            get
            {
                if (parent != null)
                {
                    // Starts at the previous sibling and walks forward in pre-order until the step
                    // that lands on this node. The node before that is the deepest last descendant
                    // of the sibling.
                    for (TNode sibling = PreviousSibling; sibling != null; sibling = sibling.Next)
                    {
                        TNode next = sibling.Next;
                        if (next == This) return sibling;
                    }
                }
                // Without a previous sibling, the parent comes just before this node in pre-order;
                // for a root it is null.
                return parent;
            }
        }

        /// <summary>
        /// Gets a subsequent node in pre-order, which ancestor nodes contain passed node in descendants.
        /// </summary>
        public TNode Next
        {
            get
            {
                // Pre-order visits the first child before any sibling.
                if (Children.Count > 0) return Children[0];

                TreeNodeBase<TNode> node = this;
                while (node != null)
                {
                    TNode nnext = node.NextSibling;
                    if (nnext != null) return nnext;

                    // With no sibling at this level, it climbs and tries the parent's next
                    // sibling; reaching the root ends the traversal with null.
                    node = (TreeNodeBase<TNode>)node.parent;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a node on the left of this node.
        /// </summary>
        public TNode Left
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Gets a node on the right of this node.
        /// </summary>
        public TNode Right
        {
            get
            {
                if (Children.Count > 0) return Children[0];
                return null;
            }
        }

        /// <summary>
        /// Gets an enumerable object which enumerates all nodes in ancestory line.
        /// </summary>
        public IEnumerable<TNode> Ancestors
        {
            get
            {
                TNode currentNode = parent;
                while (currentNode != null)
                {
                    yield return currentNode;
                    currentNode = currentNode.parent;
                }
            }
        }
        /// <summary>
        /// Gets the sibling node at the specifies delta.
        /// </summary>
        /// <param name="delta">The delta to the sibling.</param>
        /// <returns>The sibling node of <c>delta</c> apart from this.</returns>
        public TNode GetSiblingByIndex(int delta)
        {
            if (parent != null)
            {
                // IndexOf returns -1 if this node is not in its parent's Children, so a delta of 1
                // would then return the first child.
                int index = parent.Children.IndexOf(This) + delta;
                if ((0 <= index) && (index < parent.Children.Count))
                {
                    return parent.Children[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether a specified node is contained in this node.
        /// </summary>
        /// <param name="node">The node to check.</param>
        /// <returns><c>true</c> if <c>node</c> is contained in this node; otherwise, <c>false</c>.</returns>
        public bool Contains(TNode node)
        {
            if (node == null) throw new ArgumentNullException("node");

            // This compares references, so a node contains itself; the search recurses through all
            // descendants.
            if (node == this) return true;
            foreach (TNode child in Children)
            {
                if ((child != null) && child.Contains(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Traverses all descendant nodes in a pre-order.
        /// </summary>
        /// <returns>An enumerable object which traverses all descendant nodes.</returns>
        public IEnumerable<TNode> TraverseDescendants()
        {
            foreach (TNode child in Children)
            {
                // Null children are yielded too, but they are not descended into.
                yield return child;
                if (child != null)
                {
                    foreach (TNode descendant in child.TraverseDescendants())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// Invokes processes before <c>Parent</c> property changes.
        /// </summary>
        protected virtual void ParentChangingImpl()
        {
        }

        /// <summary>
        /// Invokes processes after <c>Parent</c> property changes.
        /// </summary>
        protected virtual void ParentChangedImpl()
        {
        }

        /// <summary>
        /// Raises the <c>ParentChanging</c> event with the provided arguments.
        /// </summary>
        /// <param name="e">Specifies the event arguments to use.</param>
        protected virtual void OnParentChanging(EventArgs e)
        {
            if (ParentChanging != null)
            {
                ParentChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <c>ParentChanged</c> event with the provided arguments.
        /// </summary>
        /// <param name="e">Specifies the event arguments to use.</param>
        protected virtual void OnParentChanged(EventArgs e)
        {
            if (ParentChanged != null)
            {
                ParentChanged(this, e);
            }
        }

        /// <summary>
        /// Handles the <c>CollectionChanging</c> event of the <c>Children</c> property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Provides data for the event.</param>
        void Children_CollectionChanging(object sender, ObservableCollectionChangeEventArgs<TNode> e)
        {
            switch (e.Action)
            {
                case ObservableCollectionChangeAction.Insert:
                case ObservableCollectionChangeAction.Replace:
                    if (e.NewItem != null)
                    {
                        // Rejects a node that is this node, that already has a parent, or that
                        // shares this tree's root. This stops a node from being added twice and
                        // stops cycles.
                        if ((e.NewItem == This) || (e.NewItem.parent != null) || (e.NewItem.Root == Root))
                        {
                            throw new InvalidOperationException("Cannot set the item.");
                        }
                    }
                    break;
                default:
                    break;
            }

            switch (e.Action)
            {
                case ObservableCollectionChangeAction.Clear:
                    // Runs before the clear, while the children are still in the collection, so
                    // each one is detached.
                    foreach (TNode child in this.Children)
                    {
                        if (child != null)
                        {
                            // Handled in the changing step, so the child is unparented before it
                            // leaves the collection.
                            child.Parent = null;
                        }
                    }
                    break;
                case ObservableCollectionChangeAction.Remove:
                case ObservableCollectionChangeAction.Replace:
                    if (e.OldItem != null)
                    {
                        TNode node = (TNode)e.OldItem;
                        node.Parent = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the <c>CollectionChanged</c> event of the <c>Children</c> property.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Provides data for the event.</param>
        void Children_CollectionChanged(object sender, ObservableCollectionChangeEventArgs<TNode> e)
        {
            switch (e.Action)
            {
                case ObservableCollectionChangeAction.Insert:
                case ObservableCollectionChangeAction.Replace:
                    if (e.NewItem != null)
                    {
                        TNode node = (TNode)e.NewItem;
                        // Set only after the insert or replace, so that GetSiblingByIndex inside
                        // ParentChanged handlers finds the node among its parent's children.
                        node.Parent = This;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Represents a type that defines a node of a generic tree.
    /// </summary>
    /// <typeparam name="T">The type of data.</typeparam>
    public class TreeNode<T> : TreeNodeBase<TreeNode<T>>
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Gets the instance of type <c>TreeNode&lt;T&gt;</c>.
        /// </summary>
        protected override TreeNode<T> This
        {
            get { return this; }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string representation of the current object.</returns>
        public override string ToString()
        {
            return (this.Data == null) ? base.ToString() : this.Data.ToString();
        }

        /// <summary>
        /// Searches for a specified data in this tree.
        /// </summary>
        /// <param name="match">Specifies the predicate to search the data..</param>
        /// <returns>The first node which matches the conditions defined by <c>match</c>; <c>null</c> if no such node found.</returns>
        public TreeNode<T> Find(Predicate<T> match)
        {
            if (match == null) throw new ArgumentNullException("match");

            // The data is tested on this node first, so the search is pre-order and returns the
            // node nearest the top.
            if (match(this.Data)) return this;

            foreach (TreeNode<T> child in Children)
            {
                TreeNode<T> node;
                if ((child != null) && (node = child.Find(match)) != null) return node;
            }
            return null;
        }
    }
}
