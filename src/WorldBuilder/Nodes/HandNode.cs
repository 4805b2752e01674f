/*
 * Exposes the live pose of one tracked hand as three Vector3 outputs: position, rotation and point
 * direction. Both constructors settle which hand is used and then call Initialize. Initialize
 * creates the outputs around getter callbacks that read the rig through NodeTree.ReferenceProvider
 * each time a value is pulled. The chosen hand is kept twice: as the enum m_HandType for the
 * getters, and as its name string m_HandTypeData for saving through GetExtraData. InsertVisual
 * adds a dropdown whose change callback rewrites both fields, so later reads follow the new hand
 * at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class HandNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Fixed class identity; NodeClassGuid parses this string with Guid.Parse on every access,
        /// so it has to stay in valid Guid format.
        /// </summary>
        public static string NODE_GUID { get { return "ccff5603-5899-4fa5-b2ba-a1dd31da3097"; } }
        public static string NODE_CLASS_NAME { get { return "Hand"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private Vector3Output m_PositionOutput;
        private Vector3Output m_RotationOutput;
        private Vector3Output m_GazeDirectionOutput;
        private HandType m_HandType;
        /// <summary>
        /// Holds the enum name of the chosen hand ("LeftHand" or "RightHand"), not the dropdown
        /// display text; this is the string GetExtraData hands out and the file constructor parses
        /// back.
        /// </summary>
        private string m_HandTypeData;

        /// <summary>
        /// The numeric values double as dropdown indices: LeftHand 0 matches LEFT_HAND and
        /// RightHand 1 matches RIGHT_HAND in the list built in InsertVisual.
        /// </summary>
        enum HandType
        {
            LeftHand = 0,
            RightHand
        }

        /// <summary>
        /// Display text shown in the dropdown; OnHandSelectionChanged compares against LEFT_HAND to
        /// map a choice back to an enum name.
        /// </summary>
        private const string LEFT_HAND = "Left Hand";
        private const string RIGHT_HAND = "Right Hand";

        /// <summary>
        /// Creates a fresh node that defaults to the right hand; each output gets a new Guid and
        /// INVALID_GUID as its reference, so it starts unconnected.
        /// </summary>
        public HandNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            m_HandTypeData = HandType.RightHand.ToString();
            m_HandType = HandType.RightHand;

            Initialize(nodeInstanceGuid, System.Guid.NewGuid(), NodeTree.INVALID_GUID, System.Guid.NewGuid(), NodeTree.INVALID_GUID, System.Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        /// <summary>
        /// Rebuilds a node from a saved entry: the hand name comes from the file's string table at
        /// ExtraDataStringId, and the outputs reuse their stored identities and connections.
        /// </summary>
        public HandNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.getter;

            m_HandTypeData = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            // A stored name that does not parse falls back to the right hand and rewrites
            // m_HandTypeData, so the next save stores a usable name.
            if (!Enum.TryParse(m_HandTypeData, out m_HandType))
            {
                m_HandTypeData = HandType.RightHand.ToString();
                m_HandType = HandType.RightHand;
            }

            // Reads Outputs[0], [1] and [2] as position, rotation and point direction, the order
            // Initialize adds them in; the entry needs at least three outputs.
            Initialize(nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
        }

        /// <summary>
        /// Wraps each getter method in a Vector3Output, links it to the given reference and appends
        /// it to Outputs; the append order fixes the output indices the file constructor relies on.
        /// </summary>
        private void Initialize(System.Guid nodeInstanceGuid, Guid positionOutputId, Guid positionOutputRef, Guid rotationOutputId, Guid rotationOutputRef, Guid gazeDirectionOutputId, Guid gazeDirectionOutputRef)
        {
            m_PositionOutput = new Vector3Output(NodeTree, nodeInstanceGuid, positionOutputId, GetPosition, false);
            m_PositionOutput.InputReference = positionOutputRef;
            m_RotationOutput = new Vector3Output(NodeTree, nodeInstanceGuid, rotationOutputId, GetRotation, false);
            m_RotationOutput.InputReference = rotationOutputRef;
            m_GazeDirectionOutput = new Vector3Output(NodeTree, nodeInstanceGuid, gazeDirectionOutputId, GetPointDirection, false);
            m_GazeDirectionOutput.InputReference = gazeDirectionOutputRef;

            Outputs.Add(m_PositionOutput);
            Outputs.Add(m_RotationOutput);
            Outputs.Add(m_GazeDirectionOutput);

            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_GazeDirectionOutput.DisplayName = "point direction";

            CanEditTitle = false;
        }

        public override string GetExtraData(NodeFile nodeFile)
        {
            return m_HandTypeData;
        }

        /// <summary>
        /// Returns Vector3.zero while no rig is available; otherwise any value other than LeftHand
        /// reads the right hand.
        /// </summary>
        private Vector3 GetPosition()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
                return Vector3.zero;

            if (m_HandType == HandType.LeftHand)
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandPosition();
            else
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandPosition();
        }

        /// <summary>
        /// Same null-rig and hand selection rule as GetPosition, reading rotation instead.
        /// </summary>
        private Vector3 GetRotation()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
                return Vector3.zero;

            if (m_HandType == HandType.LeftHand)
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandRotation();
            else
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandRotation();
        }

        /// <summary>
        /// Same null-rig and hand selection rule as GetPosition, reading the hand's direction for
        /// the "point direction" output.
        /// </summary>
        private Vector3 GetPointDirection()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
                return Vector3.zero;

            if (m_HandType == HandType.LeftHand)
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandDirection();
            else
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandDirection();
        }

        DropdownField m_HandTypeDropdown;
        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            List<string> handTypes = new List<string>
            {
                LEFT_HAND,
                RIGHT_HAND
            };

            // The current enum value selects the initial entry, e.g. RightHand (1) preselects
            // "Right Hand".
            m_HandTypeDropdown = NodeTree.ReferenceProvider.ElementFactory.CreateDropdownField(null, "Hand", handTypes, (int)m_HandType, DropdownStyles.nodeDropdown, LabelStyles.defaultTitle);
            m_HandTypeDropdown.RegisterValueChangedCallback((evt) => OnHandSelectionChanged( evt.newValue));
            // Index 1 places the dropdown right after the title field, which the base InsertVisual
            // added first, and above the content box.
            m_NodeBox.Insert(1, m_HandTypeDropdown);
        }
        private string OnHandSelectionChanged(string inString)
        {
            // Any text other than LEFT_HAND selects the right hand.
            m_HandTypeData = (inString == LEFT_HAND) ? HandType.LeftHand.ToString() : HandType.RightHand.ToString();
            if (!Enum.TryParse(m_HandTypeData, out m_HandType))
            {
                m_HandTypeData = HandType.RightHand.ToString();
                m_HandType = HandType.RightHand;
            }

            return inString;
        }
    }
}
