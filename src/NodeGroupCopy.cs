/*
 * Wraps a list of NodeCopy records so Json.NET writes them under the key CopyNodes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class NodeGroupCopy
{
    [JsonIgnore] public List<NodeCopy> NodeCopies => m_NodeCopies;

    [JsonProperty("CopyNodes")] private List<NodeCopy> m_NodeCopies;

    public NodeGroupCopy(List<NodeCopy> nodeCopies)
    {
        m_NodeCopies = nodeCopies;
    }
}
