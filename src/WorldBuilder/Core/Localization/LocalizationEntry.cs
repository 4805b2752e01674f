/*
 * Data holder pairing a key with its original and localized text.
 */
using UnityEngine;

namespace WorldBuilder.Core.Localization
{
    public class LocalizationEntry
    {
        public string Key { get; set; }
        public string OriginalText { get; set; }

        public string LocalizedText { get; set; }
    }
}
