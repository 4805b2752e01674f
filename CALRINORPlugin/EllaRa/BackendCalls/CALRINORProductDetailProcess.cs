/*
 * Fetches one product's details by guid with a GET and unwraps the reply's data member into
 * ProductDetail. One constructor takes an order item from the purchased-items list and keeps it.
 * The other takes a bare guid and names the process after it. Text fields arrive as arrays of
 * value and language pairs. Files and images reuse the purchased-items file type.
 */
using Daltavio.Processes;
using Newtonsoft.Json;
using UnityEngine;
using EllaRa.DALNOREN;
using EllaRa.BackendCalls;
using CyvaZo.AssetManagement;

using UnityEngine.Networking;

namespace EllaRa.BackendCalls
{
    class CALRINORProductDetailProcess : CALRINORWebRequest
    {
        public static readonly string BASE_URL = CALRINORCommunicationSettings.CreateUri("api/products/details/");

        private CALRINORPurchasedItemsProcess.OrderItem m_Item;
        
        private CALRINOR_ProductDetail m_ProductDetail;

        public CALRINOR_ProductDetail ProductDetail
        {
            get => m_ProductDetail;
        }

        /// <summary>
        /// One localized text entry. Name and both descriptions hold an array of these, one per
        /// language.
        /// </summary>
        public class CALRINOR_LocalizedeString
        {
            public string value;
            public string language;
        }

        public class CALRINOR_Ownwer
        {
            public int id;
            public string label;
        }

        public class CALRINOR_ProductDetail
        {

            public int id;
            public string guid;
            public int productTypeId;
            public CALRINOR_LocalizedeString[] name;
            public CALRINOR_LocalizedeString[] shortDescription;
            public CALRINOR_LocalizedeString[] fullDescription;
            public bool isDownload;
            public string createdAt;
            public int createdBy;
            public CALRINORPurchasedItemsProcess.CALRINOR_File[] files;
            public CALRINORPurchasedItemsProcess.CALRINOR_File[] images;
            public CALRINOR_Ownwer owner;
            public int[] categories;
        }

        /// <summary>
        /// Shape of the whole reply: a status string around the detail object under data.
        /// </summary>
        public class ProductDetailWrapper
        {
            public string status;
            public CALRINOR_ProductDetail data;
        }

        /// <summary>
        /// item must not be null, because its productGuid is read while the base URI is built.
        /// </summary>
        public CALRINORProductDetailProcess(string name, CALRINORPurchasedItemsProcess.OrderItem item) : base(name, BASE_URL + item.productGuid)
        {            
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Get;
            m_Item = item;
        }

        /// <summary>
        /// The guid goes into the process name too, so guid "abc" gives a process named
        /// GetProductDetails_abc.
        /// </summary>
        public CALRINORProductDetailProcess(string productGuid) : base("GetProductDetails_" + productGuid, BASE_URL + productGuid)
        {
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Get;
        }

        protected override void OnSuccess(string requestResult)
        {
            // Status is marked Completed before parsing. A reply without data therefore still
            // completes, with ProductDetail left null, and callers must check for that.
            m_Status = ProcessStatus.Completed;
            m_Result = requestResult;

            ProductDetailWrapper productDetailWrapper = JsonConvert.DeserializeObject<ProductDetailWrapper>(m_Result);

            if (productDetailWrapper == null || productDetailWrapper.data == null)
            {
                Debug.LogError("productDetailWrapper or .data == null");
                return;
            }

            m_ProductDetail = productDetailWrapper.data;
        }
    }
}
