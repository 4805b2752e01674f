namespace EllaRa.BackendCalls
{
    /// <summary>
    /// The content kinds the backend gives a file (its fileContentType); the asset provider turns them into asset types.
    /// </summary>
    public enum CALRINORFileContentTypes
    {
        /// <summary>
        /// FileType2AssetType compares these values as ints against the backend's fileContentType.
        /// </summary>
        Image = 1,
        Video = 2,
        CAD = 3,
        ThirdPartyDocuments = 4
    }
}
