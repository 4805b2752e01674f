/*
 * Holds one node's data as a Json.NET-serializable record: its runtime type, class GUID, position,
 * the instance GUID it came from, and the GUIDs of its outputs and what they referenced. Only the
 * JsonProperty fields are serialized; NewNode and IsInvalid live only at runtime and are filled in
 * later through their setters.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using UnityEngine;
using WorldBuilder.Nodes;

public class NodeCopy
{
    [JsonProperty("Type")] private Type m_Type = null;
    [JsonProperty("ClassGuid")] private Guid m_ClassGuid;
    /// <summary>
    /// Position is kept as two floats so the JSON holds plain numbers; the Position property
    /// rebuilds the Vector2 on each read.
    /// </summary>
    [JsonProperty("PositionX")] private float m_PositionX = 0;
    [JsonProperty("PositionY")] private float m_PositionY = 0;
    [JsonProperty("OriginalInstanceId")] private Guid m_OriginalInstanceGuid;
    [JsonProperty("OriginalOutputGuids")] private List<Guid> m_OriginalOutputGuids;
    [JsonProperty("OriginalOutputReferences")] private List<Guid> m_OriginalOutputReferences;
    [JsonIgnore] private NodeBase m_NewNode = null;
    [JsonIgnore] private bool m_IsInvalid = false;

    [JsonIgnore] public Type Type => m_Type;
    [JsonIgnore] public Guid ClassGuid => m_ClassGuid;
    [JsonIgnore] public Vector2 Position => new Vector2(m_PositionX, m_PositionY);
    [JsonIgnore] public Guid OriginalInstanceGuid => m_OriginalInstanceGuid;
    [JsonIgnore] public List<Guid> OriginalOutputGuids => m_OriginalOutputGuids;
    [JsonIgnore] public List<Guid> OriginalOutputReferences => m_OriginalOutputReferences;
    [JsonIgnore] public NodeBase NewNode => m_NewNode;
    [JsonIgnore] public bool IsInvalid => m_IsInvalid;

    public NodeCopy(Type type, Guid classGuid, Vector2 position,
        Guid originalInstanceGuid,
        List<Guid> originalOutputGuids, List<Guid> originalOutputReferences) 
    {
        m_Type = type;
        m_ClassGuid = classGuid;
        m_PositionX = position.x;
        m_PositionY = position.y;
        m_OriginalInstanceGuid = originalInstanceGuid;
        // The caller's own list instances are stored, so later changes to those lists show here.
        m_OriginalOutputGuids = originalOutputGuids;
        m_OriginalOutputReferences = originalOutputReferences;
    }

    public void SetNewNode(NodeBase newNode)
    {
        m_NewNode = newNode;
    }

    public void SetIsInvalid(bool isInvalid)
    {
        m_IsInvalid = isInvalid;
    }
}
