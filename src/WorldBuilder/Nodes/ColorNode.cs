/*
 * Color constant node with a single Color output and no inputs. A new node starts yellow with a
 * fresh, unconnected output. A loaded node takes its output identity and connection from the file
 * entry, and its color from the file's Vector4List keyed by that output identity, with x, y, z and
 * w becoming r, g, b and a.
 */
using System;using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class ColorNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "4cf07da6-a511-43bc-b685-f1b95792909e"; } }
        public static string NODE_CLASS_NAME { get { return "Color"; } }
        private Nodes.IO.ColorOutput m_ColorOutput;
        private Nodes.IO.InputBase m_Vector4Input;
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public ColorNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid) 
        {
            Initialize(nodeInstanceGuid, Color.yellow, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        public ColorNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity) 
        {
            VariableMode = VarMode.editable;

            Initialize(nodeFileEntry.Identity, (Color)nodeFile.Vector4List[nodeFileEntry.Outputs[0].Identity], nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
        }
        /// <summary>
        /// The output's reference is the port it was connected to, or INVALID_GUID when there is
        /// none.
        /// </summary>
        private void Initialize(Guid nodeInstanceGuid, Color colorValue, Guid outputId, Guid outputRef)
        {
            m_ColorOutput = new Nodes.IO.ColorOutput(NodeTree, nodeInstanceGuid, outputId);
            m_ColorOutput.ColorValue = colorValue;
            m_ColorOutput.InputReference = outputRef;
            Outputs.Add(m_ColorOutput);
        }
        #region NodebasePublicMethods
        public override void InsertVisual(NodeTreeVisualizer visualizer, UnityEngine.UIElements.VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            // Assigning the value to itself runs the ColorValue setter again now that the base has
            // inserted the visual.
            m_ColorOutput.ColorValue = m_ColorOutput.ColorValue;
        }
        #endregion
    }
}
