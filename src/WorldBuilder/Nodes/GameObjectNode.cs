/*
 * Puts one scene object, found by its id through ObjectManager, into a node graph: it can read the
 * object's transform and visibility and, in setter mode, write them. Both constructors build the
 * ports through MakeInputs and MakeOutputs. MakeOutputs looks up the object once and caches its
 * Transform and VisibilityData. The output lambdas read that cache each time they are evaluated,
 * so they report the object's current state. RunAction runs when the flow input fires. It can
 * rebind the node to another object, applies each connected input in a fixed order, and then
 * continues the flow with Run.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine.UIElements;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Nodes
{
    public class GameObjectNode : NodeBase, INodeBase
    {
        #region Fields
        /// <summary>
        /// Id of the bound scene object, resolved through ObjectManager.Instance. The object output
        /// returns this field lazily, so when RunAction rebinds the node, downstream nodes see the
        /// new id.
        /// </summary>
        private Guid            m_GameObjectId;
        private OutputBase      m_FlowOutput;
        private GameObjectOutput    m_GameObjectOutput;
        private Vector3Output   m_PositionOutput;
        private Vector4Output   m_RotationOutput;
        private Vector3Output   m_ScaleOutput;
        private Vector3Output   m_LocalPositionOutput;
        private Vector4Output   m_LocalRotationOutput;
        private BoolOutput      m_VisiblityOutput;
        private InputBase       m_FlowInput;
        private InputBase       m_GameObjectInput;
        private InputBase       m_PositionInput;
        private InputBase       m_RotationInput;
        private InputBase       m_ScaleInput;
        private InputBase       m_LocalPositionInput;
        private InputBase       m_LocalRotationInput;
        private InputBase       m_VisibilityInput;
        private InputBase       m_SetFlyBackInput;
        /// <summary>
        /// Cached when the ports are built and refreshed when RunAction rebinds the node. The
        /// transform output lambdas read this cache at evaluation time and return zero vectors when
        /// it is null.
        /// </summary>
        private Transform       m_Transform;
        /// <summary>
        /// May be null when there is no object or the object has no VisibilityData component. The
        /// visibility output then reports false.
        /// </summary>
        private VisibilityData  m_VisibilityData;
        #endregion
        #region Properties
        public static string NODE_GUID => "3d7601b1-cbbb-4c39-bfc1-f069abc5af10";
        public static string NODE_CLASS_NAME => "Scene Object";
        /// <summary>
        /// Parsed from NODE_GUID on every access.
        /// </summary>
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static bool IsSearchable => false;
        #endregion
        #region Constructors
        /// <summary>
        /// Rebuilds a saved node from its file entry. Each port keeps its stored identity and
        /// connection, so existing links in the tree still resolve.
        /// </summary>
        public GameObjectNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry ) 
            : base( nodeTree, nodeFileEntry.Identity )
        {
            VariableMode = nodeFileEntry.VarMode;
            Title = nodeFileEntry.Title;

            // Inputs are only read from the entry in setter mode. Inputs[0] to Inputs[6] must
            // exist in that case.
            if ( IsSetter )
            MakeInputs( nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, // flow
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, // go
                nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid, // pos
                nodeFileEntry.Inputs[3].Identity, nodeFileEntry.Inputs[3].ConnectionGuid, // rot
                nodeFileEntry.Inputs[4].Identity, nodeFileEntry.Inputs[4].ConnectionGuid, // scale
                nodeFileEntry.Inputs[5].Identity, nodeFileEntry.Inputs[5].ConnectionGuid, // local pos
                nodeFileEntry.Inputs[6].Identity, nodeFileEntry.Inputs[6].ConnectionGuid, // local rot
                nodeFileEntry.Inputs.Count < 8 ? Guid.NewGuid() : nodeFileEntry.Inputs[7].Identity, // visibility
                nodeFileEntry.Inputs.Count < 8 ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[7].ConnectionGuid, // visibility
                nodeFileEntry.Inputs.Count < 9 ? Guid.NewGuid() : nodeFileEntry.Inputs[8].Identity, // was added later so may not exist
                nodeFileEntry.Inputs.Count < 9 ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[8].ConnectionGuid // was added later so may not exist
            );

            // The scene object id is stored in GameObjectReferenceList under the identity of the
            // object output (Outputs[1]). Outputs[0] to Outputs[6] must exist, and only the
            // visibility output at index 7 is optional.
            MakeOutputs( nodeFileEntry.Identity,
                nodeFile.GameObjectReferenceList[ nodeFileEntry.Outputs[1].Identity ],
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, // flow
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, // go
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid, // pos
                nodeFileEntry.Outputs[3].Identity, nodeFileEntry.Outputs[3].ConnectionGuid, // rot
                nodeFileEntry.Outputs[4].Identity, nodeFileEntry.Outputs[4].ConnectionGuid, // scale
                nodeFileEntry.Outputs[5].Identity, nodeFileEntry.Outputs[5].ConnectionGuid, // local pos
                nodeFileEntry.Outputs[6].Identity, nodeFileEntry.Outputs[6].ConnectionGuid, // local rot
                nodeFileEntry.Outputs.Count < 8 ? Guid.NewGuid() : nodeFileEntry.Outputs[7].Identity, // visibility
                nodeFileEntry.Outputs.Count < 8 ? NodeTree.INVALID_GUID : nodeFileEntry.Outputs[7].ConnectionGuid // visibility
            );

            // The title follows the bound object's name, so the user cannot edit it.
            CanEditTitle = false;
        }

        /// <summary>
        /// Builds a getter node with no object. Unless ObjectManager resolves INVALID_GUID,
        /// MakeOutputs finds no identifier data and marks the node invalid.
        /// </summary>
        public GameObjectNode( NodeTree nodeTree, Guid nodeInstanceGuid )
            : this( nodeTree, nodeInstanceGuid, NodeTree.INVALID_GUID, VarMode.getter )
        {
        }

        /// <summary>
        /// Creates a fresh node bound to gameObjectId. Every port gets a new identity and starts
        /// unconnected.
        /// </summary>
        public GameObjectNode( NodeTree nodeTree, Guid nodeInstanceGuid, Guid gameObjectId, VarMode varMode = VarMode.getter)
            : base( nodeTree, nodeInstanceGuid )
        {
            VariableMode = varMode;

            // In getter mode MakeInputs returns at once, so these fresh ids go unused.
            MakeInputs( nodeInstanceGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID, // flow
                Guid.NewGuid(), NodeTree.INVALID_GUID, // go
                Guid.NewGuid(), NodeTree.INVALID_GUID, // pos
                Guid.NewGuid(), NodeTree.INVALID_GUID, // rot
                Guid.NewGuid(), NodeTree.INVALID_GUID, // scale
                Guid.NewGuid(), NodeTree.INVALID_GUID, // local pos
                Guid.NewGuid(), NodeTree.INVALID_GUID, // local rot
                Guid.NewGuid(), NodeTree.INVALID_GUID, // visibility
                Guid.NewGuid(), NodeTree.INVALID_GUID // set fly back
            );

            MakeOutputs( nodeInstanceGuid, gameObjectId,
                Guid.NewGuid(), NodeTree.INVALID_GUID, // flow
                Guid.NewGuid(), NodeTree.INVALID_GUID, // go
                Guid.NewGuid(), NodeTree.INVALID_GUID, // pos
                Guid.NewGuid(), NodeTree.INVALID_GUID, // rot
                Guid.NewGuid(), NodeTree.INVALID_GUID, // scale
                Guid.NewGuid(), NodeTree.INVALID_GUID, // local pos
                Guid.NewGuid(), NodeTree.INVALID_GUID, // local rot
                Guid.NewGuid(), NodeTree.INVALID_GUID // visibility
            );

            CanEditTitle = false;
        }

        /// <summary>
        /// Binds the node to gameObjectId and builds the eight outputs. Each output is constructed
        /// with a lambda rather than a stored value, so reading it later samples the cached
        /// transform or visibility at that moment.
        /// </summary>
        void MakeOutputs( 
            Guid    nodeInstanceGuid, Guid gameObjectId,
            Guid    flowOutId, Guid flowOutRef,
            Guid    goOutId, Guid goOutRef,
            Guid    posOutId, Guid posOutRef,
            Guid    rotOutId, Guid rotOutRef,
            Guid    scaleOutId, Guid scaleOutRef,
            Guid    localPosId, Guid localPosRef,
            Guid    localRotId, Guid localRotRef,
            Guid    visibilityId, Guid visibilityRef
            )
        {
            m_GameObjectId = gameObjectId;

            var    objectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData( gameObjectId );
            // A failed lookup clears m_IsValid, but construction continues with null caches, so
            // the outputs still exist and return defaults.
            if ( objectIdentifierData == null )
            {
                m_IsValid = false;
            }

            var     go = objectIdentifierData != null ? objectIdentifierData.gameObject : null;
            m_Transform = go != null ? go.transform : null;
            m_VisibilityData = go != null ? go.GetComponent<VisibilityData>() : null;

            if ( objectIdentifierData != null )
            {
                // Titles the node with the scene object's name when the lookup succeeds.
                Title = objectIdentifierData.Name;
            }

            // The flow output has an empty label and uses the flow symbol.
            m_FlowOutput = new OutputBase( NodeTree, nodeInstanceGuid, flowOutId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW )
            {
                InputReference = flowOutRef
            };

            // Returns the field rather than a captured value, so a rebind in RunAction shows
            // through to this output.
            m_GameObjectOutput = new GameObjectOutput( NodeTree, nodeInstanceGuid, goOutId, () => { return m_GameObjectId; } )
            {
                InputReference = goOutRef
            };

            m_PositionOutput = new Vector3Output( NodeTree, nodeInstanceGuid, posOutId, () => { return m_Transform != null ? m_Transform.position : new Vector3(); }, false )
            {
                InputReference = posOutRef
            };

            // A rotation quaternion is packed into a Vector4 as x, y, z, w. For example, the
            // identity rotation reads as (0, 0, 0, 1), and with no transform the output reads (0,
            // 0, 0, 0).
            m_RotationOutput = new Vector4Output( NodeTree, nodeInstanceGuid, rotOutId, () => { return m_Transform != null ? new Vector4( m_Transform.rotation.x, m_Transform.rotation.y, m_Transform.rotation.z, m_Transform.rotation.w ) : new Vector4(); }, false )
            {
                InputReference = rotOutRef
            };

            // Scale reports localScale, the scale relative to the parent.
            m_ScaleOutput = new Vector3Output( NodeTree, nodeInstanceGuid, scaleOutId, () => { return m_Transform != null ? m_Transform.localScale : new Vector3(); }, false )
            {
                InputReference = scaleOutRef
            };

            m_LocalPositionOutput = new Vector3Output( NodeTree, nodeInstanceGuid, localPosId, () => { return m_Transform != null ? m_Transform.localPosition : new Vector3(); }, false )
            {
                InputReference = localPosRef
            };

            m_LocalRotationOutput = new Vector4Output( NodeTree, nodeInstanceGuid, localRotId, () => { return m_Transform != null ? new Vector4( m_Transform.localRotation.x, m_Transform.localRotation.y, m_Transform.localRotation.z, m_Transform.localRotation.w ) : new Vector4(); }, false )
            {
                InputReference = localRotRef
            };

            // True only when a VisibilityData component was found and its IsVisible flag is set.
            m_VisiblityOutput = new BoolOutput( NodeTree, nodeInstanceGuid, visibilityId, () => { return m_VisibilityData != null && m_VisibilityData.IsVisible; }, false,"Boolean")
            {
                InputReference = visibilityRef
            };

            m_GameObjectOutput.DisplayName = "scene object";
            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_ScaleOutput.DisplayName = "scale";
            m_LocalPositionOutput.DisplayName = "relative position";
            m_LocalRotationOutput.DisplayName = "relative rotation";
            m_VisiblityOutput.DisplayName = "visibility";

            // The outputs are added in the same order that the file constructor reads by index:
            // flow, object, position, rotation, scale, local position, local rotation, visibility.
            Outputs.Add( m_FlowOutput );
            Outputs.Add( m_GameObjectOutput );
            Outputs.Add( m_PositionOutput );
            Outputs.Add( m_RotationOutput );
            Outputs.Add( m_ScaleOutput );
            Outputs.Add( m_LocalPositionOutput);
            Outputs.Add( m_LocalRotationOutput );
            Outputs.Add( m_VisiblityOutput );
        }

        /// <summary>
        /// Builds the nine setter inputs. It returns without creating any input when the node is
        /// not a setter, so in getter mode every input field stays null.
        /// </summary>
        void MakeInputs( 
            Guid    nodeInstanceGuid, 
            Guid    flowId, Guid flowRef,
            Guid    goId, Guid goRef,
            Guid    posId, Guid posRef,
            Guid    rotId, Guid rotRef,
            Guid    scaleId, Guid scaleRef,
            Guid    localPosId, Guid localPosRef,
            Guid    localRotId, Guid localRotRef,
            Guid    visibilityId, Guid visibilityRef,
            Guid    setFlyBackId, Guid setFlyBackRef
            )
        {
            // only create inputs for the setter
            if ( IsSetter == false )
            {
                return;
            }

            // Firing the flow input calls this node's RunAction.
            m_FlowInput = new InputBase( NodeTree, nodeInstanceGuid, flowId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW )
            {
                RunAction = RunAction,
                OutputReference = flowRef
            };

            // Labels are shown only when the node is not also a getter. The fly-back input is the
            // exception and is always labelled.
            m_GameObjectInput = new InputBase( NodeTree, nodeInstanceGuid, goId, IsGetter == false ?  "object" : "", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = goRef
            };

            m_PositionInput = new InputBase( NodeTree, nodeInstanceGuid, posId, IsGetter == false ?  "position" : "", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = posRef
            };

            m_RotationInput = new InputBase( NodeTree, nodeInstanceGuid, rotId, IsGetter == false ? "rotation" : "", NodeFactory.VarType.Vector4, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = rotRef
            };

            m_ScaleInput = new InputBase( NodeTree, nodeInstanceGuid, scaleId, IsGetter == false ? "scale" : "", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = scaleRef
            };

            m_LocalPositionInput = new InputBase( NodeTree, nodeInstanceGuid, localPosId, IsGetter == false ? "relative position" : "", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = localPosRef
            };

            m_LocalRotationInput = new InputBase( NodeTree, nodeInstanceGuid, localRotId, IsGetter == false ? "relative rotation" : "", NodeFactory.VarType.Vector4, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = localRotRef
            };

            m_VisibilityInput = new InputBase( NodeTree, nodeInstanceGuid, visibilityId, IsGetter == false ? "visibility" : "", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = visibilityRef
            };

            m_SetFlyBackInput = new InputBase( NodeTree, nodeInstanceGuid, setFlyBackId, "set fly back", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED )
            {
                OutputReference = setFlyBackRef
            };

            // The inputs are added in the order the file constructor indexes them, 0 to 8, with
            // set fly back last.
            Inputs.Add( m_FlowInput );
            Inputs.Add( m_GameObjectInput );
            Inputs.Add( m_PositionInput );
            Inputs.Add( m_RotationInput );
            Inputs.Add( m_ScaleInput );
            Inputs.Add( m_LocalPositionInput );
            Inputs.Add( m_LocalRotationInput );
            Inputs.Add( m_VisibilityInput );
            Inputs.Add( m_SetFlyBackInput );
        }

        /// <summary>
        /// Looks up the object again and checks that it still has a GameObject and a Transform.
        /// These checks can only clear m_IsValid, so the result also carries any earlier failure,
        /// such as one recorded in MakeOutputs.
        /// </summary>
        public override bool Validate()
        {
            ObjectIdentifierData     identity = ObjectManager.Instance.GetObjectIdentifierData( m_GameObjectId );
            if ( identity == null )
            {
                m_IsValid = false;
            }

            var     go = identity != null ? identity.gameObject : null;
            if ( go == null )
            {
                m_IsValid = false;
            }

            if ( (go != null ? go.transform : null) == null )
            {
                m_IsValid = false;
            }

            return m_IsValid;
        }
        #endregion

        #region Methods
        /// <summary>
        /// In setter mode, first rebinds the node if its object input is linked to a
        /// GameObjectOutput. It then applies each connected input whose source output has the
        /// expected type and skips the rest. Afterwards it calls Run, which is all a getter node
        /// does here.
        /// </summary>
        public void RunAction()
        {
            ObjectIdentifierData     identity = ObjectManager.Instance.GetObjectIdentifierData( m_GameObjectId );
            // Starts from the stored id. The object-input step below can replace go with another
            // object.
            GameObject      go = identity != null ? identity.gameObject : null;

            if ( IsSetter )
            {
                // Rebinding replaces the id, the title and both caches, so the node's own outputs
                // now describe the new object too.
                if ( m_GameObjectInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_GameObjectInput.OutputReference );
                    if ( otherOutput is GameObjectOutput )
                    {
                        var     goOutput = (GameObjectOutput)otherOutput;
                        m_GameObjectId = goOutput.GameObjectValue;

                        var     objectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData( m_GameObjectId );
                        Title = objectIdentifierData.name;
                        go = objectIdentifierData.gameObject;
                        m_Transform = go != null ? go.transform : null;
                        m_VisibilityData = go != null ? go.GetComponent<VisibilityData>() : null;
                    }
                }

                // World position is written before local position. If both inputs are connected,
                // the local position is applied last and sets the final placement relative to the
                // parent.
                if ( m_PositionInput.HasValidConnection() ) 
                { 
                    var     otherOutput = NodeTree.FindOutput( m_PositionInput.OutputReference );
                    if ( otherOutput is Vector3Output )
                    {
                        var     vec3Output = (Vector3Output)otherOutput;
                        go.transform.position = vec3Output.Vector3Value;
                    }
                }

                if ( m_RotationInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_RotationInput.OutputReference );
                    if ( otherOutput is Vector4Output )
                    {
                        var     vec4Output = (Vector4Output)otherOutput;
                        // Rebuilds the quaternion from the Vector4 components x, y, z, w, the
                        // reverse of the packing used by the rotation outputs.
                        go.transform.rotation = new UnityEngine.Quaternion( vec4Output.Vector4Value.x, vec4Output.Vector4Value.y, vec4Output.Vector4Value.z, vec4Output.Vector4Value.w );
                    }
                }

                if ( m_ScaleInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_ScaleInput.OutputReference );
                    if ( otherOutput is Vector3Output )
                    {
                        var     vec3Output = (Vector3Output)otherOutput;
                        go.transform.localScale = vec3Output.Vector3Value;
                    }
                }

                if ( m_LocalPositionInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_LocalPositionInput.OutputReference );
                    if ( otherOutput is Vector3Output )
                    {
                        var     vec3Output = (Vector3Output)otherOutput;
                        go.transform.localPosition = vec3Output.Vector3Value;
                    }
                }

                // Like position, local rotation comes after world rotation and so overrides it
                // when both are connected.
                if ( m_LocalRotationInput.HasValidConnection() )
                {
                    var otherOutput = NodeTree.FindOutput( m_LocalRotationInput.OutputReference );
                    if ( otherOutput is Vector4Output )
                    {
                        var     vec4Output = (Vector4Output)otherOutput;
                        go.transform.localRotation = new UnityEngine.Quaternion(vec4Output.Vector4Value.x, vec4Output.Vector4Value.y, vec4Output.Vector4Value.z, vec4Output.Vector4Value.w);
                    }
                }

                if ( m_VisibilityInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_VisibilityInput.OutputReference );
                    if ( otherOutput is BoolOutput )
                    {
                        var     boolOutput = (BoolOutput)otherOutput;
                        // Fetches VisibilityData from the object directly instead of using the
                        // cache. Objects without the component are skipped.
                        var     component = go.GetComponent<VisibilityData>();
                        if ( component != null )
                        {
                            component.ChangeVisibility( boolOutput.BoolValue );
                        }
                    }
                }

                if ( m_SetFlyBackInput.HasValidConnection() )
                {
                    var     otherOutput = NodeTree.FindOutput( m_SetFlyBackInput.OutputReference );
                    if ( otherOutput is BoolOutput )
                    {
                        var     boolOutput = (BoolOutput)otherOutput;
                        // Fly back is set through the VisualObjectData component when the object
                        // has one.
                        var     component = go.GetComponent<VisualObjectData>();
                        if ( component != null )
                        {
                            component.SetFlyBack( boolOutput.BoolValue );
                        }
                    }
                }
            }

            Run();
        }

        /// <summary>
        /// After the base class builds the visuals, refreshes the title from the object's current
        /// name, which may have changed since construction.
        /// </summary>
        public override void InsertVisual( NodeTreeVisualizer visualizer, VisualElement root, Vector2 position )
        {
            base.InsertVisual( visualizer, root, position );

            var     identity = ObjectManager.Instance.GetObjectIdentifierData( m_GameObjectId );
            if ( identity != null )
            {
                Title = identity.Name;
            }
        }
        #endregion
    }
}
