using System;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A dropdown of the project's assets of one type.
    /// </summary>
    public interface IUIAssetSelectionDropdownField
    {
        DropdownField DropdownField { get; }
        void SetValue(int index);
        /// <summary>
        /// Selects by asset id rather than by index, without notifying the AddOnSelectedCallback
        /// callbacks.
        /// </summary>
        void SetValueWithoutNotify(Guid selectedAssetId);
        void AddOnSelectedCallback(Action<Asset> onSelectedCallback);
        int GetIndex();
    }
}
