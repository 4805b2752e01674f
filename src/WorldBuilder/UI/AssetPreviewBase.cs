/*
 * Common base type for the preview data that inspectors store in m_Preview and cast back to read.
 */
namespace WorldBuilder.UI
{
    public abstract class AssetPreviewBase
    {
        protected AssetPreviewBase() { }
    }
}
