/*
 * Provides an output connector that adds nothing to OutputBase; the caller chooses its display
 * name, variable type and symbol class, which defaults to a filled circle.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace WorldBuilder.Nodes.IO
{
    public class ExportOutput : OutputBase
    {
        public ExportOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, string displayName, NodeFactory.VarType varType, string symbolClass = "connector_symbol_filled_circle") 
        : base(nodeTree, ownerGuid, outputGuid, displayName, varType, symbolClass)
        {        
        }
    }
}
