/*
 * Lets a flow node move the player's session to another location when triggered: the flow input
 * calls ChangeLocation, which stops the current tree run and passes m_LocationPath to the hopper
 * reference. The path is either a project location name or free text typed as an external URL, and
 * it is saved as the node's extra data string. In the editor a dropdown lists "External Location"
 * followed by the project's location names, and a Url text field is shown only when the path is
 * external.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Modes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Player;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;
using WorldBuilder.Utility;

namespace WorldBuilder.Nodes
{
    public class ChangeLocationNode : NodeBase
    {
        private InputBase m_FlowIn;

        /// <summary>
        /// Holds either the name of a project location or an external URL; GetExtraData saves it
        /// and the file constructor reads it back.
        /// </summary>
        private string m_LocationPath;
        private DropdownField m_LocationDropdown;
        private TextField m_LocationText;

        public static string NODE_GUID => "30718e87-bb96-49fb-b66f-98a3b8d07e5b";
        public static string NODE_CLASS_NAME => "Change Location";

        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        public ChangeLocationNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            m_LocationPath = "";
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public ChangeLocationNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // The stored extra data string is taken as the path without any check against the
            // current location list.
            m_LocationPath = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid);
        }

        /// <summary>
        /// Both constructors build the single flow input here; it has no outputs, since triggering
        /// the node changes location instead of passing flow on.
        /// </summary>
        private void MakeIO(Guid ownerId, Guid flowInId, Guid flowInRef)
        {
            m_FlowIn = new InputBase(
                NodeTree,
                ownerId,
                flowInId,
                "",
                NodeFactory.VarType.Flow,
                SYMBOL_FLOW);
            m_FlowIn.OutputReference = flowInRef;
            m_FlowIn.RunAction = new Action(ChangeLocation);
            Inputs.Add(m_FlowIn);
        }

        private void ChangeLocation()
        {
            // Stops the tree from running before the location changes.
            NodeTree.LogicRunner.SetRunTree(false);
            NodeTree.ReferenceProvider.HopperReference.ChangeLocation(m_LocationPath);
        }
        public override string GetExtraData(NodeFile nodeFile)
        {
            return m_LocationPath;
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            m_NodeTreeVisualizer = visualizer;
            base.InsertVisual(visualizer, root, position);

            var locations = FindLocations();
            // A path not found among the location names gives -1, which the code below treats as
            // an external URL.
            int index = locations.IndexOf(m_LocationPath);

            var elementFactory = NodeTree.ReferenceProvider.ElementFactory;

            m_LocationDropdown = elementFactory.CreateDropdownField(null, "Destination", locations, index, DropdownStyles.FillLabel);
            // Choosing an entry in the dropdown calls OnSelectLocation, which decides whether the
            // Url field is shown.
            m_LocationDropdown.RegisterValueChangedCallback(evt => OnSelectLocation(evt.newValue));

            m_LocationText = elementFactory.CreateTextField(null, "Url", TextFieldStyles.Large);
            m_LocationText.RegisterCallback<ChangeEvent<string>>(OnValueChanged);
            if (index == -1)
            {
                // external location:
                m_LocationDropdown.index = 0;
                m_LocationText.value = m_LocationPath;
                m_LocationText.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_LocationDropdown.index = index;
                m_LocationText.style.display = DisplayStyle.None;
            }
            m_NodeBox.Add(m_LocationDropdown);
            m_NodeBox.Add(m_LocationText);
        }

        private string OnSelectLocation(string inString)
        {
            if (m_LocationText is null || inString is null)
            {
                // not initialized
                return "";
            }
            var locations = FindLocations();
            var index = locations.IndexOf(inString);
            // Index 0 is the "External Location" entry: the path stays as it is and the Url field
            // is shown for editing, while any other entry becomes the path and hides the field.
            if (index == 0)
            {
                // external location:
                m_LocationDropdown.index = 0;
                m_LocationText.value = m_LocationPath;
                m_LocationText.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_LocationPath = inString;
                m_LocationDropdown.value = m_LocationPath;
                m_LocationText.style.display = DisplayStyle.None;
            }
            m_NodeTreeVisualizer.ForceRedraw();
            return inString;
        }
        protected virtual void OnValueChanged(ChangeEvent<string> e)
        {
            // Text typed into the Url field becomes the path as typed.
            m_LocationPath = e.newValue;
        }
        /// <summary>
        /// Builds the dropdown entries each time it is called, so locations added to the project
        /// show up the next time it runs.
        /// </summary>
        private List<string> FindLocations()
        {
            var locations = new List<string>();
            // First entry is always external location:
            locations.Add("External Location");
            foreach (var loc in NodeTree.ReferenceProvider.Project.ILocations)
            {
                locations.Add(loc.Name);
            }
            return locations;
        }

    }
}
