/*
 * Builds a catalog of node descriptions by reflecting over every loaded assembly for concrete
 * NodeBase subclasses, once at construction and again on each Refresh. Each description stores the
 * class's static name, guid and search flag, plus delegates that wrap the class's two required
 * constructors: one for new nodes, one for nodes read from a NodeFile. The CreateNode overloads
 * and CreateVarNode pick a description, invoke the matching delegate and add the result to the
 * given NodeTree. FilterTitles and GetNodeDescription query the same list, and a type that fails
 * any requirement is logged and left out instead of stopping the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class NodeFactory
    {
        /// <summary>
        /// One creatable node class, identified across saves and clipboard copies by classGuid.
        /// </summary>
        public class NodeDescription
        {
            public string name;
            public string context;
            public bool isSearchable;
            public Func<NodeTree, Guid, NodeBase> create;
            public Func<NodeTree, Worldbuilder.Nodes.FileIO.NodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry, NodeBase> load;
            public Guid classGuid;
            public NodeDescription(string name, string context, string classId, bool isSearchable, Func<NodeTree, Guid, NodeBase> create, Func<NodeTree, Worldbuilder.Nodes.FileIO.NodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry, NodeBase> load)
            {
                this.name = name;
                this.context = context;
                this.isSearchable = isSearchable;
                this.create = create;
                this.load = load;

                // The guid string must parse as a Guid; a null or malformed NODE_GUID throws here,
                // and GetNodeDescriptionList catches and logs it, so that class is skipped.
                this.classGuid = new Guid(classId);
            }
        }

        public const string STD_CONTEXT = "DALTAVIO";

        /// <summary>
        /// Replaced as a whole list on Refresh, so descriptions a caller already holds keep their
        /// old delegates.
        /// </summary>
        private List<NodeDescription> m_NodeDescriptons;
        public NodeFactory()
        {
            Refresh();
        }

        public void Refresh()
        {
            m_NodeDescriptons = GetNodeDescriptionList();
        }

        public NodeBase CreateNode(NodeTree nodeTree, Func<NodeTree, Guid, NodeBase> create)
        {
            NodeBase newNode = null;
            try
            {
                // Each call gets a fresh instance Guid; a null create delegate or a throwing
                // constructor leaves newNode null, so nothing is added to the tree.
                newNode = create?.Invoke(nodeTree, Guid.NewGuid());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if(newNode != null)
            {
                nodeTree.AddNode(newNode);
            }

            return newNode;
        }

        public NodeBase CreateNode(NodeTree nodeTree, Plugins.IReferenceProvider referenceProvider, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
        {
            foreach (NodeDescription nodeDescription in m_NodeDescriptons)
            {
                // Matches on the saved class guid; if the load constructor throws, a warning is
                // logged and the method ends up returning null, since guids are unique and no
                // later description can match.
                if (nodeDescription.classGuid == nodeFileEntry.ClassGuid)
                {
                    try
                    {
                        NodeBase node = nodeDescription.load?.Invoke(nodeTree, nodeFile, nodeFileEntry);
                        nodeTree.AddNode(node);
                        return node;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"cannot create node of class {nodeFileEntry.ClassGuid}, Exception: {e}");
                    }
                }
            }
            return null;
        }

        public NodeBase CreateVarNode(NodeTree nodeTree, Guid varGuidId, Guid nodeClassGuid)
        {
            NodeBase returnNode = null;
            foreach (NodeDescription nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.classGuid == nodeClassGuid)
                {
                    try
                    {
                        // Unlike the other CreateNode, the caller's guid becomes the instance Guid
                        // passed to the (NodeTree, Guid) constructor; exceptions are swallowed
                        // without logging.
                        returnNode = nodeDescription.create?.Invoke(nodeTree, varGuidId);
                        nodeTree.AddNode(returnNode);
                        return returnNode;
                    }
                    catch { }
                }
            }
            return returnNode;
        }

        public List<NodeDescription> FilterTitles(string title)
        {
            List<NodeDescription> returnList = new List<NodeDescription>();

            // Both sides are lowercased, so the search ignores case: "go" matches a node named "Go
            // To". A null title throws here.
            title = title.ToLower();

            foreach (NodeDescription node in m_NodeDescriptons)
            {
                if (!node.isSearchable)
                    continue;

                // An empty title or "flow" returns every searchable description, in catalog order.
                if ((title == "") || title == "flow")
                {
                    returnList.Add(node);
                }
                else if (node.name.ToLower().Contains(title))
                {
                    returnList.Add(node);
                }
            }
            return returnList;
        }

        public NodeDescription GetNodeDescription(Guid classGuid)
        {
            foreach (NodeDescription nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.classGuid == classGuid)
                {
                    return nodeDescription;
                }
            }
            return null;
        }

        private static List<NodeDescription> GetNodeDescriptionList()
        {
            HashSet<string> classGuids = new HashSet<string>();
            List<NodeDescription> nodeDescriptions = new List<NodeDescription>();
            // The HashSet is shared across all types so a repeated NODE_GUID is caught; the first
            // type reaching a guid keeps it.
            foreach (Type type in GetAllNodeTypes())
            {
                try
                {
                    NodeDescription nodeDescription = CreateNodeDescriptionFromType(type, classGuids);

                    if (nodeDescription != null)
                    {
                        nodeDescriptions.Add(nodeDescription);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            return nodeDescriptions;
        }

        private static List<Type> GetAllNodeTypes()
        {
            // Collect every concrete class that inherits from NodeBase
            List<Type> types = new List<Type>();
            Type nodeBaseType = typeof(NodeBase);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // IsSubclassOf excludes NodeBase itself but includes indirect subclasses, and
                // abstract intermediates are filtered out.
                types.AddRange(Misc.AssemblyTypes.GetLoadableTypes(asm).
                    Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(nodeBaseType)));
            }

            return types;
        }

        private static NodeDescription CreateNodeDescriptionFromType(Type type, HashSet<string> guids)
        {
            // FlattenHierarchy lets a public static property declared on a base class satisfy this
            // lookup, so a subclass that declares no NODE_GUID of its own inherits its base's guid
            // and then fails the duplicate check.
            PropertyInfo nameProperty = (type.GetProperty("NODE_CLASS_NAME", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
            if(nameProperty == null)
            {
                throw new NotImplementedException($"Node {type.Name} has no property of type string and name \"NODE_CLASS_NAME\"");
            }
            // Evaluates to null when the property is not a string.
            string name = nameProperty.GetValue(null) as string;

            PropertyInfo guidProperty = (type.GetProperty("NODE_GUID", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
            if (guidProperty == null)
            {
                throw new NotImplementedException($"Node {type.Name} has no property of type string and name \"NODE_GUID\"");
            }
            string guid = guidProperty.GetValue(null) as string;
            if (guids.Contains(guid))
            {
                throw new Exception($"A node with the same node guid already exists! guid: {guid}");
            }
            // The guid is recorded before the constructor checks below, so even a type rejected
            // later for a missing constructor blocks any later type with the same guid.
            guids.Add(guid);

            PropertyInfo isSearchableProperty = (type.GetProperty("IsSearchable", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
            bool isSearchable = true;
            if (isSearchableProperty != null)
            {
                // IsSearchable is optional and defaults to true; a non-bool value throws an
                // InvalidCastException, which the caller logs.
                isSearchable = (bool) isSearchableProperty.GetValue(null);
            }

            // Needs a public instance constructor with exactly (NodeTree, Guid); it backs both
            // creating nodes from the search list and CreateVarNode.
            ConstructorInfo createConstructorInfo = type.GetConstructor(new Type[] { typeof(NodeTree), typeof(Guid) });
            if (createConstructorInfo == null)
            {
                throw new NotImplementedException($"Node {type.Name} has no constructor with types: NodeTree, Guid");
            }
            Func<NodeTree, Guid, NodeBase> create = (NodeTree nodeTree, Guid instanceGuid) =>
            {
                return createConstructorInfo.Invoke(new object[] { nodeTree, instanceGuid}) as NodeBase;
            };

            // The load constructor rebuilds a node from its saved NodeFileEntry and is required
            // even if the class is only ever created fresh.
            ConstructorInfo loadConstructorInfo = type.GetConstructor(new Type[] { typeof(NodeTree), typeof(Worldbuilder.Nodes.FileIO.NodeFile), typeof(Worldbuilder.Nodes.FileIO.NodeFileEntry)});
            if (loadConstructorInfo == null)
            {
                throw new NotImplementedException($"Node {type.Name} has no constructor with types: NodeTree, NodeFile, NodeFileEntry");
            }
            Func<NodeTree, Worldbuilder.Nodes.FileIO.NodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry, NodeBase> load = (NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) =>
            {
                return loadConstructorInfo.Invoke(new object[] { nodeTree, nodeFile, nodeFileEntry }) as NodeBase;
            };

            // Every discovered class is tagged with STD_CONTEXT.
            return new NodeDescription(name, STD_CONTEXT, guid, isSearchable, create, load);
        }

        public enum VarType
        {
            Flow,
            /// <summary>
            /// Exec is an alias with the same underlying value as Flow, so the two compare equal.
            /// </summary>
            Exec = Flow,
            String,
            Bool,
            Vector2,
            Vector3,
            Vector4,
            Float,
            Int,

            GameObject,
            Color,

            Image2D,
            Image360,
            Audio,
            Model,

            TaskDescription
        }

        /// <summary>
        /// Context defaults to STD_CONTEXT; create has the same shape as NodeDescription.create.
        /// </summary>
        public class ListData
        {
            public string Context = STD_CONTEXT;
            public string Name;
            public VarType VarType;
            public Func<NodeTree, Guid, NodeBase> create;
        }
    }
}
