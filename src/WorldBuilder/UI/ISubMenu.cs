using System;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A menu page opened from the side bar; plugins add their items when it is built.
    /// </summary>
    public interface ISubMenu
    {
        /// <summary>
        /// Handlers get the page being built and register their own items on it.
        /// </summary>
        event Action<IUIMenuPage> OnMenuBuild;
    }
}
