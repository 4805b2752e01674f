/*
 * Creates a product on the backend. The constructor serialises a new-product details object to
 * JSON as a POST body. On success the reply is parsed, and its data.guid becomes ProductGuid.
 * Errors go to the base handler and are then logged.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    public class CALRINORCreateProductProcess : CALRINORWebRequest
    {
        /// <summary>
        /// Resolved once, when the type initialises, from the base URI the settings hold at that
        /// moment.
        /// </summary>
        public static readonly string URL = CALRINORCommunicationSettings.CreateUri("micro_product/product/add");

        private string m_ProductGuid = "";

        public string ProductGuid
        {
            get => m_ProductGuid;
        }

        public CALRINORCreateProductProcess(CALRINOR_NewProductDetails details) : base("CreateProduct", URL)
        {
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Post;
            // Public fields serialise under their declared names, so the details class defines the
            // wire format.
            string jsonDetails = JsonConvert.SerializeObject(details);
            m_Data = jsonDetails;
        }

        protected override void OnSuccess(string requestResult)
        {
            m_Result = requestResult;
            CALRINOR_NewProductResponse response = JsonConvert.DeserializeObject<CALRINOR_NewProductResponse>(m_Result);
            // If the reply is unreadable or has no data, ProductGuid keeps its empty-string
            // default instead of becoming null.
            if (response != null && response.data != null)
                m_ProductGuid = response.data.guid;
        }

        protected override void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            base.OnError(errorResult, errorMessage);
            Debug.LogError("Failed: " + errorMessage);
        }
    }

    [System.Serializable]
    class CALRINOR_NewProductResponse : CALRINORResultMessageBase
    {
        public CALRINOR_NewProductResponseData data;
    }

    [System.Serializable]
    class CALRINOR_NewProductResponseData
    {
        public string guid;
    }


}
