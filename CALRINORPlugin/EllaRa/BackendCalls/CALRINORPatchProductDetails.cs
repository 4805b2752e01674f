/*
 * Two JSON bodies for patching a product. One also replaces categories and file ids, and the
 * smaller one carries only the name and both descriptions.
 */
namespace EllaRa.BackendCalls
{
    [System.Serializable]
    public class CALRINOR_PatchProductDetails
    {
        public string name;
        public string shortDescription;
        public string fullDescription;
        public int[] categories;
        public int[] fileIds;
    }

    [System.Serializable]
    public class CALRINOR_PatchProductNameAndDescription
    {
        public string name;
        public string shortDescription;
        public string fullDescription;
    }
}
