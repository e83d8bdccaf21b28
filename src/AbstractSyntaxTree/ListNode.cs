/*
 * Wraps a generic list of nodes so that a sequence sits in the tree and is visited as one node.
 */
using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A sequence of nodes.
    /// </summary>
    public class ListNode<T> : Node where T : Node
    {
        public ListNode()
        {
            // The setter is private, so List is never null; callers add to it rather than replace
            // it.
            this.List = new List<T>();
        }

        public List<T> List { get; private set; }

        public override object Visit(IVisitor visitor, object argument)
        {
            return visitor.VisitListNode(this, argument);
        }
    }
}
