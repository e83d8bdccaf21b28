using System.Globalization;
using System.IO;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// A node of the syntax tree, with its place in the script text.
    /// </summary>
    public abstract class Node
    {
        public ISourceBounds Bounds { get; set; }

        /// <summary>
        /// Gets the node as script text.
        /// </summary>
        public virtual string String
        {
            get
            {
                var writer = new StringWriter(CultureInfo.InvariantCulture);
                this.Visit(new PrinterVisitor(writer));
                return writer.ToString();
            }
        }

        public object Visit(IVisitor visitor)
        {
            return this.Visit(visitor, null);
        }

        /// <summary>
        /// Calls the visitor's method for this kind of node.
        /// </summary>
        public abstract object Visit(IVisitor visitor, object argument);

        public override string ToString()
        {
            return this.String;
        }
    }
}
