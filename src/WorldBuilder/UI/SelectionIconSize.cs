using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different sizes that can be used for selection icons.
    /// </summary>
    public enum SelectionIconSize
    {
        /// <summary> Default size of a window selection type. </summary>
        Standard,
        /// <summary> Bigger size for a window selection icon. </summary>
        Large,
        /// <summary>
        /// Aliases of Standard; Large is the only other size.
        /// </summary>
        Default = Standard, Small = Standard,
    }
}
