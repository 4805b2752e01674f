/*
 * Builds the World menu with five sub-pages, each one delegated to its own page controller's
 * BuildPage. The menu is created on the first open only, and later opens reuse it. OnMenuBuild
 * fires once, after the built-in items are registered, so subscribers can add or change items
 * before the first page is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIWorldMenuController : MonoBehaviour, ISubMenu
    {
        public event Action<IUIMenuPage> OnMenuBuild;

        [Header("General References")]
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [Header("Page References")]
        [SerializeField]
        private UIWizardsPageController m_WizardsPageController;
        [SerializeField]
        private UIMultiuserPageController m_MultiuserPageController;
        [SerializeField]
        private UIExportPageController m_ExportPageController;
        [SerializeField]
        private UIPublishingTargetsPageController m_PublishingTargetsPageController;
        [SerializeField]
        private UIPublishingPageController m_PublishingPageController;

        private IUIMenuPage m_WorldMenu;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            // Runs before the open check, so closing the World menu also hides the window for
            // creating a publishing target.
            m_PublishingTargetsPageController.ChangeVisibilityCreateTargetWindow(open);

            if (!open)
            {
                return;
            }

            // Reopening reuses the existing menu and switches to the Publishing item instead of
            // Export.
            if (m_WorldMenu != null)
            {
                m_WorldMenu.OpenMenuItem("Publishing");
                return;
            }

            pageRoot.Clear();

            m_WorldMenu = m_ElementFactory.CreateMenuPage(pageRoot, "World");
            m_WorldMenu.RegisterMenuItemLocalized("Wizards", "WORLD_MENU_WIZARDS_LABEL", "#WORLD_MENU_WIZARDS", m_WizardsPageController.BuildPage);
            m_WorldMenu.RegisterMenuItemLocalized("Multiuser", "WORLD_MENU_MULTIUSER_LABEL", "#WORLD_MENU_MULTIUSER", m_MultiuserPageController.BuildPage);
            m_WorldMenu.RegisterMenuItemLocalized("Export", "WORLD_MENU_EXPORT", "#WORLD_MENU_EXPORT", m_ExportPageController.BuildPage);
            m_WorldMenu.RegisterMenuItemLocalized("Publishing Target", "WORLD_MENU_PUBLISHING_TARGET", "#WORLD_MENU_PUBLISHING_TARGET", m_PublishingTargetsPageController.BuildPage);
            m_WorldMenu.RegisterMenuItemLocalized("Publishing", "WORLD_MENU_PUBLISHING", "#WORLD_MENU_PUBLISHING", m_PublishingPageController.BuildPage);

            OnMenuBuild?.Invoke(m_WorldMenu);

            // The first build always lands on the Export page.
            m_WorldMenu.OpenMenuItem("Export");
        }
    }
}
