/*
 * Provides a color output whose value is picked from a color field placed in the node's visual.
 * Setting ColorValue also tints Label's background once the visual exists.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace WorldBuilder.Nodes.IO
{
    public class ColorOutput : OutputBase
    {
        public new const string CLASS_OUTPUTCONNECTOR_ENUM = "outputconnector_enum";

        public enum BoolEnum
        {
            False,
            True
        }

        Color m_ColorValue;
        public Color ColorValue 
        { 
            get => m_ColorValue;
            set 
            {
                m_ColorValue = value;
                // Label is null until a visual has been built, so values set earlier are stored
                // without tinting anything.
                if (Label != null) 
                { 
                    Label.style.backgroundColor = m_ColorValue;
                }            
            } 
        }
   
        public ColorOutput(NodeTree nodeTree, System.Guid ownerGuid, System.Guid outputGuid) : base(nodeTree, ownerGuid, outputGuid, "Color", NodeFactory.VarType.Color, "connector_symbol_filled_circle")
        {
            
        }

        public override void InsertVisual(NodeTreeVisualizer nodeTreeVisualizer, VisualElement outputBox)
        {
            base.InsertVisual(nodeTreeVisualizer, outputBox);
            // Hides the text label built by the base visual. The color field is inserted at index
            // 0 so it appears before the other connector content.
            m_LabelVe.style.display = DisplayStyle.None;
            var colorVis = new VisualElement();
            OutputConnectorBox.Insert(0, colorVis);
            colorVis.style.marginLeft = 5;
            colorVis.style.marginRight = 5;
            NodeTree.ReferenceProvider.ElementFactory.CreateColorField(colorVis, m_ColorValue, OnColorChanged);
        }

        void OnColorChanged(Color color)
        {
            ColorValue = color;
            Label.style.backgroundColor = color;
        }
    }
}
