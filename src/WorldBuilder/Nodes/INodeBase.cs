/*
 * Declares static members a node class exposes: display name, class identifier string, input and
 * output type lists.
 */
using System.Collections.Generic;

namespace WorldBuilder.Nodes
{
    public interface INodeBase
    {
        public static string NODE_CLASS_NAME { get; }
        public static string NODE_GUID { get; }
        public static List<NodeFactory.VarType> InputTypes { get; }
        public static List<NodeFactory.VarType> OutputTypes { get; }
    }
}
