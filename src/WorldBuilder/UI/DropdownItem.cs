using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// An item of a <see cref="UIDropdownMenu"/>; an item without a name is a separator.
    /// </summary>
    public class DropdownItem
    {
        public string MenuName { get; }
        public Action<DropdownMenuAction> Callback { get; }
        public DropdownMenuAction.Status Status { get; }
        /// <summary>
        /// Only a null name marks a separator; any non-null string makes a normal item.
        /// </summary>
        public bool IsSeperator => MenuName == null;

        /// <summary>
        /// Pass null as menuName to create a separator.
        /// </summary>
        public DropdownItem(string menuName, Action<DropdownMenuAction> callback = null, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            MenuName = menuName;
            Callback = callback;
            Status = status;
        }
    }
}
