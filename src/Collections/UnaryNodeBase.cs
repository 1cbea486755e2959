using System;
using System.Collections.Generic;

namespace CysaTor.Collections
{
    /// <summary>
    /// Provides a base implementation of a singly-linked node type.
    /// </summary>
    /// <typeparam name="TNode">The type of node being implemented.</typeparam>
    public abstract class UnaryNodeBase<TNode> where TNode : UnaryNodeBase<TNode>
    {
        TNode next;

        /// <summary>
        /// Gets a reference to this node.
        /// </summary>
        protected abstract TNode This { get; }
        /// <summary>
        /// Gets or sets the next node in the list.
        /// </summary>
        public TNode Next
        {
            get { return next; }
            set
            {
                // A node may not be its own successor. Only this direct self-link is rejected
                // here.
                if (value == this)
                    throw new InvalidOperationException("Cannot set the node.");

                next = value;
            }
        }

        /// <summary>
        /// Gets an enumerable list of all nodes in the sequence.
        /// </summary>
        public IEnumerable<TNode> Nodes
        {
            get
            {
                // The walk starts at this node, so earlier nodes are never visited. It runs lazily
                // and stops at the first null link.
                for (TNode node = This; node != null; node = node.next)
                    yield return node;
            }
        } // Nodes ends


        /// <summary>
        /// Searches the sequence for a node which satisfies a specified condition.
        /// </summary>
        /// <param name="match">An object which evaluates the condition of searching for a node.</param>
        /// <returns>The node if found, otherwise null.</returns>
        public TNode Find(Predicate<TNode> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");

            // The walk is in link order, so the first node that matches wins, and it can be this
            // node itself.
            foreach (TNode node in Nodes)
                if (match(node))
                    return node;

            // Null means no node from here to the end of the chain matched.
            return null;
        } // Find ends
    } // class UnaryNodeBase ends
} // namespace CysaTor.Collections
