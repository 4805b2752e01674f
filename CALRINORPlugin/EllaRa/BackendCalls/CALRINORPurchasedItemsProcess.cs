/*
 * Fetches all of the current user's orders in one request and flattens them into a list of
 * distinct purchased products. The request asks for one page of up to 9999 orders, sorted by
 * createdAt descending. OnSuccess stores the raw reply and calls ProcessData. ProcessData walks
 * each order's items, copies the order's createdAt onto each item and keeps the first item seen
 * per productGuid. OrderItems stays null if the reply or its data can't be read. It becomes an
 * empty list when every order is skipped.
 */
using Daltavio.Processes;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using EllaRa.DALNOREN;
using EllaRa.BackendCalls;
using CyvaZo.AssetManagement;
using System;

namespace EllaRa.BackendCalls
{
    class CALRINORPurchasedItemsProcess : CALRINORWebRequest
    {
        public static readonly string BASE_URL = CALRINORCommunicationSettings.CreateUri("api/orders/list-all?page=0&pageSize=9999&order=desc&sortField=createdAt");

        [Serializable]
        public class CALRINOR_File
        {
            public string guid;
            public int fileType;
            public string mimeType;
            public string virtualPath;
            public int fileContentType;
            public string originalFilename;
            public string createdBy;
        }

        [Serializable]
        public class OrderItem
        {
            public string name;
            public int entityId;
            public string lisenceGuid;
            public string productGuid;
            public List<CALRINOR_File> images;
            public List<CALRINOR_File> files;
            /// <summary>
            /// Not read from the item JSON, because Json.NET honours NonSerialized. ProcessData
            /// fills it from the enclosing order instead.
            /// </summary>
            [NonSerialized]
            public string createdAt;
        }

        [Serializable]
        public class ShopItem
        {
            public string createdAt;
            public List<OrderItem> orderItems;
        }

        [Serializable]
        public class PurchasedItems
        {
            public List<ShopItem> items;
        }

        [Serializable]
        public class PurchasedItemsWrapper
        {
            public string status;
            public string message;
            public PurchasedItems data;
            public string requestId;
        }

        /// <summary>
        /// Null until a readable reply has been processed; callers test for null to tell failure
        /// from an empty history.
        /// </summary>
        private List<OrderItem> m_OrderItems = null;

        public List<OrderItem> OrderItems
        {
            get => m_OrderItems;
        }

        public CALRINORPurchasedItemsProcess(string name) : base(name, BASE_URL)
        {
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            m_Method = MethodTypes.Get;
        }

        protected override void OnSuccess(string requestResult)
        {
            // Completed is set even when ProcessData later finds nothing usable, so success
            // doesn't imply OrderItems is non-null.
            m_Status = ProcessStatus.Completed;
            m_Result = requestResult;
            ProcessData();
        }

        private void ProcessData()
        {
            PurchasedItemsWrapper purchasedItemsWrapper = JsonConvert.DeserializeObject<PurchasedItemsWrapper>(m_Result);
            if (purchasedItemsWrapper == null)
            {
                Debug.LogError("purchasedItemsWrapper == null");
                return;
            }

            PurchasedItems purchasedItems = purchasedItemsWrapper.data;
            if (purchasedItems == null || purchasedItems.items == null)
            {
                Debug.LogError("purchasedItems.items == null");
                return;
            }

            // Created only after the wrapper and its item list are confirmed, so a malformed reply
            // leaves the property null rather than empty.
            m_OrderItems = new List<OrderItem>();

            foreach (var item in purchasedItems.items)
            {
                // An order with no items or no createdAt is logged and skipped, and the remaining
                // orders still load.
                if (item.orderItems == null)
                {
                    Debug.LogError("item.orderItems == null");
                    continue;
                }

                if (item.createdAt == null)
                {
                    Debug.LogError("item.createdAt == null");
                    continue;
                }

                foreach (var order in item.orderItems)
                {
                    // Items without a name are dropped without logging.
                    if (order.name == null) continue;
                    order.createdAt = item.createdAt;
                    // Deduplicates by productGuid with a linear search. With orders requested
                    // newest first, the copy kept is the latest purchase. For example, product X
                    // bought in two orders yields one entry carrying the newer order's createdAt.
                    if (m_OrderItems.Find(x => x.productGuid == order.productGuid) == null)
                        m_OrderItems.Add(order);
                }
            }
        }
    }
}
