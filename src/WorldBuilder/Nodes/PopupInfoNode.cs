/*
 * Flow node that shows an info popup with a title and message from its string inputs, and two
 * buttons. Ok continues flow through the first flow output and Cancel through the second. The
 * static type lists given to the base constructor define the pins. MakeIO binds them by position
 * and gives them names, so the list order must stay in step with those indexes. Nothing downstream
 * runs until one of the buttons is clicked.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{

  /// <summary>
  /// A node for popping up an info message.
  /// </summary>
  public class PopupInfoNode : NodeBase, INodeBase
  {
    /// <summary>
    /// Index 0 is the flow input that opens the popup, 1 is the title and 2 is the message.
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Flow,
      NodeFactory.VarType.String,
      NodeFactory.VarType.String
    };

    /// <summary>
    /// Two flow outputs: index 0 is taken by Ok and index 1 by Cancel in MakeIO.
    /// </summary>
    private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Flow,
      NodeFactory.VarType.Flow
    };

    #region IO


    private InputBase m_ShowPopup;
    private InputBase m_TitleInput;
    private InputBase m_MessageInput;

    private OutputBase m_OkFlowOut;
    private OutputBase m_CancelFlowOut;

    #region static

    public static string NODE_GUID => "206b0142-4b30-42ce-9a60-29d74598636e";
    public static string NODE_CLASS_NAME => "Popup (Info)";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

    public override string NodeClassName => NODE_CLASS_NAME;

    public static List<NodeFactory.VarType> InputTypes => m_InputTypes;

    public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

    #endregion

    #endregion

    /// <summary>
    /// A null entry gives fresh pins. The loading constructor passes its saved entry so the pins
    /// keep their identities and connections.
    /// </summary>
    public PopupInfoNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
    {
    }

    public PopupInfoNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
    {
    }

    protected override void MakeIO()
    {
      m_ShowPopup = Inputs[0];
      m_ShowPopup.DisplayName = "Show";
      // The show input's action opens the popup, and flow pauses until the user answers it.
      m_ShowPopup.RunAction = () => ShowPopup();
      m_TitleInput = Inputs[1];
      m_TitleInput.DisplayName = "title";
      m_MessageInput = Inputs[2];
      m_MessageInput.DisplayName = "message";
      m_OkFlowOut = Outputs[0];
      m_OkFlowOut.DisplayName = "Ok";
      m_CancelFlowOut = Outputs[1];
      m_CancelFlowOut.DisplayName = "Cancel";
    }

    private void ShowPopup()
    {
      // Each button label is paired with the callback that runs the matching flow output. Title
      // and message are read at the moment the popup opens.
      NodeTree.ReferenceProvider.HopperReference.ShowInfoPopup(
        m_TitleInput.GetString(), 
        m_MessageInput.GetString(), 
        ("Ok", () => OnClickOK()), 
        ("Cancel", () => OnClickCancel())
        );
    }

    private void OnClickOK()
    {
      RunFlowOutput(m_OkFlowOut);
    }

    private void OnClickCancel()
    {
      RunFlowOutput(m_CancelFlowOut);
    }
  }
}
