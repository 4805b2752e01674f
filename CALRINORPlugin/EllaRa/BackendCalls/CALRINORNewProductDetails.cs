/*
 * Defines the JSON body for creating a product. Most fields carry fixed defaults: ids of 1, one
 * unit of stock and order quantity, numeric-looking strings for size and prices, and published,
 * downloadable and shippable flags set. ownerId, productTypeId, name, both descriptions, vendorId
 * and categories have no initialiser, so the caller must fill them. If left alone they serialise
 * as 0 or null.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    [System.Serializable]
    public class CALRINOR_NewProductDetails
    {
        /// <summary>
        /// An empty class serialises as {}, so the key is present but carries no attributes.
        /// </summary>
        [System.Serializable]
        public class GenericAttributes
        {
        }

        [System.Serializable]
        public class Language
        {
            public string name = "";
            public string shortDescription = "";
            public string fullDescription = "";
        }

        [System.Serializable]
        public class Translations
        {
            /// <summary>
            /// The only translation sent is keyed gr, and its three strings default to empty.
            /// </summary>
            public Language gr = new Language();
        }

        [System.Serializable]
        public class SpecificationAttributes
        {
        }

        public int addressId = 1;
        public bool allowCustomerReviews = true;
        public bool disableBuyButton = true;
        public int displayOrder = 0;
        public bool displayStockAvailability = true;
        public bool displayStockQuantity = true;
        public GenericAttributes genericAttributes = new GenericAttributes();
        public bool hasUserAgreement = true;
        /// <summary>
        /// Dimensions, prices and weight are strings, so they go out as JSON strings rather than
        /// numbers.
        /// </summary>
        public string height = "10";
        public bool isDownload = true;
        public bool isFreeShipping = true;
        public bool isShipEnabled = true;
        public string length = "10";
        public string manufacturerPartNumber = "";
        /// <summary>
        /// Unlike the other meta fields, this has no default and serialises as null unless set.
        /// </summary>
        public string metaDescription;
        public string metaKeywords = "";
        public string metaTitle = "";
        public int minStockQuantity = 1;
        public string oldPrice = "10";
        public int orderMaximumQuantity = 1;
        public int orderMinimumQuantity = 1;
        public string price = "0";
        public string productCost = "10";
        public bool published = true;
        public bool showOnHomepage = true;
        public string sku = "";
        public SpecificationAttributes specificationAttributes = new SpecificationAttributes();
        public int status = 1;
        public int stockQuantity = 1;
        public int taxCategoryId = 1;
        public Translations translations = new Translations();
        public string userAgreementText = "";
        public int warehouseId = 1;
        public string weight = "10";
        public string width = "10";

        public int ownerId;
        public int productTypeId;
        public string name;
        public string shortDescription;
        public string fullDescription;
        public int vendorId;
        public int[] categories;
    }

}
