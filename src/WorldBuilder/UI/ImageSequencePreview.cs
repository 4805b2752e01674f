/*
 * Holds an image sequence's frame count and the one-based number of the frame on display.
 * ImageSequenceAssetInspector sets the number while browsing and reads both values for its label.
 */
using UnityEngine;

namespace WorldBuilder.UI
{
    public class ImageSequencePreview : AssetPreviewBase
    {
        private int m_NrImages = 0;
        private int m_CurrentImageNumber = 0;

        public int CurrentImageNumber => m_CurrentImageNumber;
        public int NrImages => m_NrImages;

        public ImageSequencePreview(int nrImages, int currentImageNumber)
        {
            m_NrImages = nrImages;
            m_CurrentImageNumber = currentImageNumber;
        }

        public void SetCurrentImageNumber(int currentImageNumber)
        {
            m_CurrentImageNumber = currentImageNumber;
        }
    }
}
