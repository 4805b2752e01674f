/*
 * Contract for a dropdown of the location's objects: SetValue picks by index,
 * SetValueWithoutNotify by object Guid, and added callbacks receive the chosen
 * ObjectIdentifierData.
 */
using System;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A dropdown of the location's objects.
    /// </summary>
    public interface IUIObjectSelectionDropdownField
    {
        DropdownField DropdownField { get; }
        void SetValue(int index);
        void SetValueWithoutNotify(Guid selectedObjectGuid);
        void AddOnSelectedCallback(Action<ObjectIdentifierData> onSelectedCallback);
        int GetIndex();
    }
}
