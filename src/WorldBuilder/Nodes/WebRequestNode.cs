/*
 * Sends an HTTP request when flow reaches the node, routes completion to a success or error flow
 * output, and exposes the response text as a string output. The method and URL live in m_Params:
 * the editor dropdown and text field update it, GetExtraData saves it as JSON, and the file
 * constructor restores it. On each trigger SendWebRequest checks the URL, takes an optional
 * payload and bearer token from connected inputs, and starts a WebRequestProcess. That process's
 * finish callback stores the result and chooses the outgoing flow. The saved-file constructor
 * expects three inputs and four outputs in the order MakeIO creates them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Daltavio.Processes;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class WebRequestNode : NodeBase
    {
        /// <summary>
        /// Request settings saved as JSON by GetExtraData and read back by the file constructor.
        /// Renaming a field leaves it unset when earlier saved data is loaded.
        /// </summary>
        public class Params
        {
            public string MessageType;
            public string Url;
            public Params()
            {

            }
        }
        public static string NODE_GUID => "48f562e5-40a5-46c1-b7de-f4a9df4b1723";
        public static string NODE_CLASS_NAME => "Web Request";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private InputBase m_FlowInput;
        private InputBase m_HeaderInput;
        private InputBase m_PayloadInput;
        private OutputBase m_FlowOutput;
        private OutputBase m_SuccessFlowOut;
        private OutputBase m_ErrorFlowOut;
        private StringOutput m_ResultOut;
        private Params m_Params;
        /// <summary>
        /// Dropdown choices. Their order sets the indices MessageTypeIndex returns, so GET is index
        /// 0 and the default POST is index 1.
        /// </summary>
        private List<string> m_MessageTypes;
        private DropdownField m_MethodDropdown;
        private TextField m_UrlTextField;
        private string m_Result;
        /// <summary>
        /// Builds fresh connectors with new ids and no connections, and defaults to a POST to a
        /// placeholder URL.
        /// </summary>
        public WebRequestNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid)
        {
            m_Params = new Params();
            m_MessageTypes = new List<string>
            {
                WebRequestProcess.MethodTypes.GET.ToString(),
                WebRequestProcess.MethodTypes.POST.ToString(),
                WebRequestProcess.MethodTypes.PUT.ToString(),
                WebRequestProcess.MethodTypes.DELETE.ToString()
            };
            m_Result = "";
            m_Params = new Params() { MessageType = "POST", Url = "http://mydomain/myendpoint" };

            MakeIO(            
            NodeInstanceGuid,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID,
            Guid.NewGuid(),
            NodeTree.INVALID_GUID);

        }

        /// <summary>
        /// The saved entry must list inputs as flow, header, payload and outputs as flow, success,
        /// error, value, matching MakeIO. m_Params keeps the POST default when the entry carries no
        /// extra data.
        /// </summary>
        public WebRequestNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : this(nodeTree, nodeFileEntry.Identity)
        {
            // The saved connectors and request replace the new ones.
            Inputs.Clear();
            Outputs.Clear();
            MakeIO(NodeInstanceGuid,
            nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
            nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
            nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
            nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
            nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
            nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid,
            nodeFileEntry.Outputs[3].Identity, nodeFileEntry.Outputs[3].ConnectionGuid);
            // Looks up this node's JSON in the file's string list by the entry's id.
            if (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID)
            {
                m_Params = JsonConvert.DeserializeObject<Params>(nodeFile.StringList[nodeFileEntry.ExtraDataStringId]);
            }
        }

        private void MakeIO(
            Guid nodeInstanceGuid,
            Guid flowInputId, Guid flowInputRef,
            Guid headerInputId, Guid headerInputRef,
            Guid payloadInputId, Guid payloadInputRef,
            Guid flowOutputId, Guid flowOutputRef,
            Guid successFlowOutId, Guid successFlowOutRef,
            Guid errorFlowOutId, Guid errorFlowOutRef,
            Guid resultOutputId, Guid resultOutputRef
            )
        {
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = flowInputRef;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);
            m_HeaderInput = new InputBase(NodeTree, nodeInstanceGuid, headerInputId, "Header", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
            m_HeaderInput.OutputReference = headerInputRef;
            Inputs.Add(m_HeaderInput);
            m_PayloadInput = new InputBase(NodeTree, nodeInstanceGuid, payloadInputId, "Payload", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
            m_PayloadInput.OutputReference = payloadInputRef;
            Inputs.Add(m_PayloadInput);

            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            m_SuccessFlowOut = new OutputBase(NodeTree, nodeInstanceGuid, successFlowOutId, "on success", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_SuccessFlowOut.InputReference = successFlowOutRef;
            Outputs.Add(m_SuccessFlowOut);

            m_ErrorFlowOut = new OutputBase(NodeTree, nodeInstanceGuid, errorFlowOutId, "on error", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_ErrorFlowOut.InputReference = errorFlowOutRef;
            Outputs.Add(m_ErrorFlowOut);

            m_ResultOut = new StringOutput(NodeTree, nodeInstanceGuid, resultOutputId, GetValue);
            m_ResultOut.InputReference = resultOutputRef;
            m_ResultOut.DisplayName = "Value";
            Outputs.Add(m_ResultOut);

        }

        /// <summary>
        /// Linear search for the dropdown position. An unknown or null type falls back to 0 and
        /// shows GET, which matches StringToMethodType's own fallback, so the display and the
        /// request agree.
        /// </summary>
        private int MessageTypeIndex(string messageType)
        {
            int i = 0;
            foreach (var item in m_MessageTypes)
            {
                if (item == messageType)
                    return i;
                i++;
            }
            return 0;
        }


        /// <summary>
        /// The generic TryParse used here is case-sensitive, so "POST" maps to MethodTypes.POST
        /// while "post" fails and becomes GET.
        /// </summary>
        private WebRequestProcess.MethodTypes StringToMethodType(string method)
        {
            if (Enum.TryParse<WebRequestProcess.MethodTypes>(method, out var methodType))
                return methodType;
            return WebRequestProcess.MethodTypes.GET;
        }

        /// <summary>
        /// Adds the method dropdown and URL field at positions 1 and 2 of m_NodeBox. Both are
        /// seeded from m_Params, so a loaded node shows its saved request.
        /// </summary>
        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            var index = MessageTypeIndex(m_Params.MessageType);

            m_MethodDropdown = NodeTree.ReferenceProvider.ElementFactory.CreateDropdownField(null, "", m_MessageTypes, index, UI.DropdownStyles.PrimaryFlat, UI.LabelStyles.Left);
            m_MethodDropdown.RegisterCallback<ChangeEvent<string>>(OnMethodChanged);
            m_NodeBox.Insert(1, m_MethodDropdown);

            m_UrlTextField = NodeTree.ReferenceProvider.ElementFactory.CreateTextField(null, "URL", UI.TextFieldStyles.PrimaryFlat, "", "enter URL to call");
            m_UrlTextField.value = m_Params.Url;
            m_UrlTextField.RegisterCallback<ChangeEvent<string>>(OnUrlChanged);

            m_NodeBox.Insert(2, m_UrlTextField);

        }

        /// <summary>
        /// Each edit writes straight into m_Params, so the next trigger and the next save use it
        /// without further syncing.
        /// </summary>
        protected virtual void OnUrlChanged(ChangeEvent<String> e)
        {

            m_Params.Url = e.newValue;

        }

        protected virtual void OnMethodChanged(ChangeEvent<string> e)
        {

            m_Params.MessageType = e.newValue;
        }


        public override string GetExtraData(NodeFile nodeFile)
        {
            return JsonConvert.SerializeObject(m_Params);
        }



        /// <summary>
        /// Starts the request before calling Run. The success and error flows fire from the process
        /// callback, separately from Run.
        /// </summary>
        private void RunAction()
        {
            SendWebRequest();
            Run();
        }


        string GetValue()
        {
            return m_Result;
        }

        private void SendWebRequest()
        {
            if (!Uri.IsWellFormedUriString(m_Params.Url, UriKind.Absolute))
            {

                m_Result = $"invalid URL!! ({m_Params.Url})";
                RunFlowOutput(m_ErrorFlowOut);
                return;
            }
            var headers = new Dictionary<string, string>();
            // Stays null when nothing is connected to Payload, so the process receives null rather
            // than an empty string.
            string payload = null;
            if (m_PayloadInput.HasValidConnection())
            {
                payload = m_PayloadInput.GetString();
            }
            headers["Content-Type"] = "application/json";
            headers["accept"] = "*/*";
            // The Header input carries a token: "abc" becomes "Bearer abc", while "Bearer abc" is
            // kept as is so the prefix is not doubled.
            if (m_HeaderInput.HasValidConnection())
            {
                string token = m_HeaderInput.GetString();
                headers["Authorization"] = token.StartsWith("Bearer ") ? token : $"Bearer {token}";
            }


            var process = new WebRequestProcess(StringToMethodType(m_Params.MessageType), "Node WebRequest", m_Params.Url, payload, headers);
            // The result is replaced on both outcomes, so after an error the Value output shows
            // the process's Result text instead of an earlier response.
            process.onFinished += (status) =>
            {
                m_Result = process.Result;
                if (status == Daltavio.Processes.Process.ProcessStatus.Success)
                {
                    RunFlowOutput(m_SuccessFlowOut);
                }
                else
                {
                    RunFlowOutput(m_ErrorFlowOut);
                }
            };
            // The handler is attached before Start so that a finish reported during Start is not
            // missed.
            process.Start();
        }

    }
}
