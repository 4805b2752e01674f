/*
 * Sends a PATCH to the product-details endpoint. The product is addressed by its guid in the path
 * and its numeric id in the query. The two constructors differ only in which body type they
 * serialise, so the caller chooses between a full update and a name-and-description update. The
 * raw reply is kept in m_Result, and errors are logged after base handling.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    public class CALRINORPatchProductProcess : CALRINORWebRequest
    {
        public static readonly string BASE_URL = CALRINORCommunicationSettings.CreateUri("micro_product/product/details/");

        static string GenerateURI(string productGuid, int productId)
        {
            // For example, guid "abc" and id 42 give base +
            // "micro_product/product/details/abc?id=42".
            return $"{BASE_URL}{productGuid}?id={productId}";
        }

        public CALRINORPatchProductProcess(string productGuid, int productId, CALRINOR_PatchProductDetails details) : base("PatchProduct", GenerateURI(productGuid, productId))
        {
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Patch;
            string jsonDetails = JsonConvert.SerializeObject(details);
            m_Data = jsonDetails;
        }

        public CALRINORPatchProductProcess(string productGuid, int productId, CALRINOR_PatchProductNameAndDescription details) : base("PatchProduct", GenerateURI(productGuid, productId))
        {
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Patch;
            string jsonDetails = JsonConvert.SerializeObject(details);
            m_Data = jsonDetails;
        }

        protected override void OnSuccess(string requestResult)
        {
            // The reply is stored but not parsed; no product data is read back from it.
            m_Result = requestResult;
        }

        protected override void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            base.OnError(errorResult, errorMessage);
            Debug.LogError("Failed: " + errorMessage);
        }
    }
}
