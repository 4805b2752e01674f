using Daltavio.Processes;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using EllaRa.DALNOREN;
using EllaRa.BackendCalls;
using CyvaZo.AssetManagement;

namespace EllaRa.BackendCalls
{
    class CALRINOR_DALNOREN_GetArAssetFilesProcess : Process
    {
        private const int AR_CATEGORY_ID = 10;
        private const int AR_PRESENTATIONS_ID = 11;
        private const int AR_AVATARS_ID = 12;
        private const int AR_VIDEOS_ID = 13;
        private const int AR_PANORAMA_ID = 17;

        private List<CALRINOR_DALNOREN_ArFile> m_ArFiles = null;

        public List<CALRINOR_DALNOREN_ArFile> ArFiles
        {
            get => m_ArFiles;
        }

        private class PurchasedArProduct
        {
            public CALRINORPurchasedItemsProcess.OrderItem Item;
            public CALRINOR_DALNOREN_ArFile.FileType Type;

            public PurchasedArProduct(CALRINORPurchasedItemsProcess.OrderItem item, CALRINOR_DALNOREN_ArFile.FileType type)
            {
                Item = item;
                Type = type;
            }

        }

        public CALRINOR_DALNOREN_GetArAssetFilesProcess() : base("CALRINOR_DALNOREN_GetArAssetFilesProcess")
        {

        }

        protected override IEnumerator ProcessFunc()
        {
            var purchasedOrdersProcess = new CALRINORPurchasedItemsProcess("PurchasedItems");
            yield return ProcessWrapper(purchasedOrdersProcess, "ERROR: PurchasedItems");

            if (purchasedOrdersProcess.OrderItems == null)
            {
#if UNITY_EDITOR
                UnityEngine.Debug.LogError("purchasedOrdersProcess.OrderItems == null");
#endif
                m_Status = ProcessStatus.Error;
                yield break;
            }

            List<PurchasedArProduct> purchasedArProducts = new List<PurchasedArProduct>();
            int pendingDetailedProductCount = purchasedOrdersProcess.OrderItems.Count;
            foreach(var item in purchasedOrdersProcess.OrderItems)
            {
                var productDetailProcess = new CALRINORProductDetailProcess("GetProduct", item);
                productDetailProcess.ExecuteWebRequest((status) =>
                {
                    if (status == ProcessStatus.Completed)
                    {
                        CALRINOR_DALNOREN_ArFile.FileType type = GetArFileType(productDetailProcess.ProductDetail);
                        if (type != CALRINOR_DALNOREN_ArFile.FileType.None)
                        {
                            purchasedArProducts.Add(new PurchasedArProduct(item, type));
                        }
                    }

                    --pendingDetailedProductCount;
                });
            }

            while (pendingDetailedProductCount > 0)
            {
                yield return null;
            }

            m_ArFiles = new List<CALRINOR_DALNOREN_ArFile>();
            foreach (var purchasedArProduct in purchasedArProducts)
            {
                foreach (var file in purchasedArProduct.Item.files)
                {
                    CALRINOR_DALNOREN_ArFile arFile = new CALRINOR_DALNOREN_ArFile();
                    arFile.Type = purchasedArProduct.Type;
                    arFile.Guid = file.guid;
                    arFile.Url = CALRINORCommunicationSettings.CreateUri("micro_file/file/" + file.guid);
                    arFile.ProductName = purchasedArProduct.Item.name;
                    arFile.Name = file.originalFilename;

                     m_ArFiles.Add(arFile);
                }
            }

            m_Status = ProcessStatus.Completed;
        }

        private CALRINOR_DALNOREN_ArFile.FileType GetArFileType(CALRINORProductDetailProcess.CALRINOR_ProductDetail item)
        {
            if (item == null || item.categories == null) return CALRINOR_DALNOREN_ArFile.FileType.None;

            List<int> categories = new List<int>(item.categories);

            if (!categories.Contains(AR_CATEGORY_ID)) return CALRINOR_DALNOREN_ArFile.FileType.None;
            if (categories.Contains(AR_VIDEOS_ID)) return CALRINOR_DALNOREN_ArFile.FileType.Video;
            if (categories.Contains(AR_AVATARS_ID)) return CALRINOR_DALNOREN_ArFile.FileType.Avatar;
            if (categories.Contains(AR_PRESENTATIONS_ID)) return CALRINOR_DALNOREN_ArFile.FileType.Presentation;
            if (categories.Contains(AR_PANORAMA_ID)) return CALRINOR_DALNOREN_ArFile.FileType.Panorama;

            return CALRINOR_DALNOREN_ArFile.FileType.None;
        }
    }
}
