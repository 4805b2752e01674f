/*
 * Provides a non-editable output that carries a game object's Guid identifier rather than the
 * object itself. Reads go through a getter delegate: either a supplied one, or a default that
 * returns the linked input's id when that input is connected and the stored id otherwise.
 */
using System;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Inventory;
using WorldBuilder.Nodes;

namespace WorldBuilder.Nodes.IO
{
    public class GameObjectOutput : StringOutput
    {
        Guid m_GameObjectId;
        Func<Guid> GetGameObject = null;

        /// <summary>
        /// Reading invokes the getter, while writing only sets the stored id. A custom getter
        /// therefore ignores assigned values.
        /// </summary>
        public Guid GameObjectValue { get => GetGameObject.Invoke(); set => m_GameObjectId = value; }

        Guid InternalGetGameObjectValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetGameObjectId();
                }
            }
            return m_GameObjectId;
        }

        /// <summary>
        /// Editing is fixed to false in the base call. A null getValue selects the default getter.
        /// </summary>
        public GameObjectOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid , Func<Guid> getValue) : base(nodeTree, ownerGuid, outputGuid, null, false)
        {
            if (getValue != null)
            {
                GetGameObject = getValue;
            }
            else
            {
                GetGameObject = InternalGetGameObjectValue;
            }

            Type = NodeFactory.VarType.GameObject;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.GameObject);
        }

        public void SetGetValueFunc(Func<Guid> getValue = null)
        {
            if (getValue != null)
            {
                GetGameObject = getValue;
            }
            else
            {
                GetGameObject = InternalGetGameObjectValue;
            }
        }
    }
}
