/*
 * Builds a license window from the licenses the license manager holds and keeps its table in step
 * with them. Show creates the window inside the document's first root child, fills an eight-column
 * table through AddEntries and then reveals the document. Hide clears that child and hides the
 * document again, so each Show builds the window from scratch. Adding a license through a file
 * picker, or deleting one after a confirmation popup, rebuilds the table by clearing it and
 * calling AddEntries again. Closing is refused while no valid World Builder license is installed,
 * and the user is offered to quit instead.
 */
using WorldBuilder.Licensing;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UILicenseManager : MonoBehaviour
    {
        [SerializeField]
        private LicenseManager m_LicenseManager;

        [SerializeField]
        private UIElementFactory m_ElementFactory;

        [SerializeField]
        private PopupSystem m_PopupSystem;

        [SerializeField]
        private UIDocument m_Document;

        [SerializeField]
        private IconProvider m_IconProvider;

        /// <summary>
        /// Opened by every license type badge when it is clicked.
        /// </summary>
        private const string URL = "https://www.dradevo.com/docs/world-builder-license-manager";

        /// <summary>
        /// First child of the document root. Windows are created into it, and Hide clears it.
        /// </summary>
        private VisualElement m_ContentRoot;

        private void Awake()
        {
            // The document starts hidden, and Show switches its display to Flex once the window is
            // built.
            m_Document.rootVisualElement.style.display = DisplayStyle.None;
            m_ContentRoot = m_Document.rootVisualElement[0];
        }

        public void Show()
        {
            // The window is created with an empty title. Its first child is used as the header and
            // its second as the content area, and both are filled here by hand.
            VisualElement window = m_ElementFactory.CreateWindow(m_ContentRoot, WindowStyles.kDefault | WindowStyles.kCloseable, "");
            window.style.width = 1500f;
            window.style.height = 750f;
            VisualElement header = window[0];
            header.style.height = 90f;
            VisualElement headerBar = m_ElementFactory.CreateContainer(header, ContainerStyles.kRow | ContainerStyles.kAlignCenter);
            m_ElementFactory.CreateLabel(headerBar, "License Manager", LabelStyles.kH3Left | LabelStyles.kBold);
            m_ElementFactory.CreateSpaceHorizontal(headerBar);

            Button addBtn = m_ElementFactory.CreateButton(headerBar, "Add License", ButtonStyles.kOutlineBold);
            addBtn.style.height = 35f;
            // Zero min height and zero vertical padding let the fixed 35 px height take effect
            // inside the 90 px header.
            addBtn.style.minHeight = 0f;
            addBtn.style.paddingBottom = 0f;
            addBtn.style.paddingTop = 0f;
            addBtn.style.marginRight = 20f;
            m_ElementFactory.CreateHelpButton(headerBar, "world-builder-license-manager", HelpButtonStyles.kDefault);

            Button closeButton = m_ElementFactory.CreateButton(headerBar, "", ButtonStyles.kWhite, "", "", m_IconProvider.GetIconByName("Close2"));
            // Closing goes through Hide with the license check enabled, so the window cannot
            // simply be dismissed without a valid license.
            closeButton.clicked += () =>
            {
                Hide(true);
            };

            // headerValues and columnSizes are matched by position. AddEntries depends on this
            // order: it puts type badges in column 4 and action buttons in column 7, and reads
            // column 6 as the expiration label.
            string[] headerValues = new string[]
            {
                "Product",
                "Version",
                "License Id",
                "Email",
                "Type",
                "Creation",
                "Expiration",
                "Actions",
            };
            int[] columnSizes = new int[]
            {
                160,
                100,
                300,
                0,
                165,
                110,
                120,
                80,
            };

            VisualElement contentContainer = window[1];
            // The content area grows to fill the window height and is not allowed to shrink.
            contentContainer.style.flexGrow = 1f;
            contentContainer.style.flexShrink = 0f;
            IUITable table = m_ElementFactory.CreateTable(contentContainer, headerValues, columnSizes, TableStyles.kIndentSelected, TableLabelStyles.kAlignLeft, TableEntryStyles.kIndentSelected);
            AddEntries(table);

            // The add handler captures the table, so it is registered after the table exists and
            // rebuilds that same table.
            addBtn.clicked += () =>
            {
                AddLicense(table);
            };

            m_Document.rootVisualElement.style.display = DisplayStyle.Flex;
        }

        private void Hide(bool closeCheck)
        {
            // While no valid license exists, the window stays open whatever the answer. Yes quits
            // the application, and no only dismisses the popup.
            if (closeCheck && !m_LicenseManager.HasValidWorldBuilderLicense())
            {
                m_PopupSystem.ShowYesNoPopup("License Manager", "You have no valid World Builder license installed!\nDo you want to leave the app?", () =>
                {
                    Application.Quit();
                });
                return;
            }

            // Clearing the content root removes the window, so the next Show starts from an empty
            // container.
            m_ContentRoot.Clear();
            m_Document.rootVisualElement.style.display = DisplayStyle.None;
        }

        private void AddEntries(IUITable table)
        {
            // Each license file gives one row. The Type and Actions cells get empty strings so
            // they can be filled with icon buttons afterwards.
            foreach (LicenseFile licenseFile in m_LicenseManager.Licenses)
            {
                LicenseData licenseData = licenseFile.LicenseData;
                string[] valueArray = new string[]
                {
                    licenseData.Product,
                    licenseData.Version,
                    licenseData.LicenseId.ToString(),
                    licenseData.Mail,
                    "",
                    licenseData.CreationDate.ToShortDateString(),
                    licenseData.ExpirationDate.ToShortDateString(),
                    ""
                };
                // The returned row's children are addressed by column index, in the same order as
                // headerValues.
                VisualElement row = table.Add(valueArray);
                row.style.alignItems = Align.Center;
                AddLicenseTypeButtons(row[4], licenseData);
                AddActionButtons(row[7], licenseFile, table);
                
                Label expirationDateLabel = row[6] as Label;
                // The expiration date takes its colour from the confirm style class when the
                // manager accepts the date, and from the error class otherwise.
                string expirationDateColorClassName = m_LicenseManager.ValidateLicenseExpirationDate(licenseFile) ? "--confirm-color" : "--error-color";
                Color expirationDateColor = UIStyleColorProvider.Instance.GetColorFromStyleClass(expirationDateColorClassName);
                expirationDateLabel.style.color = expirationDateColor;
            }
        }

        /// <summary>
        /// Each license type is checked on its own, so one license can show several badges laid out
        /// in a row in this fixed order. For example, data that has both Subscription and
        /// Commercial shows both icons.
        /// </summary>
        private void AddLicenseTypeButtons(VisualElement parent, LicenseData licenseData)
        {
            parent.style.flexDirection = FlexDirection.Row;
            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Developer))
            {
                CreateLicenseTypeButton(parent, "Developer_License", "#LICENSE_DEVELOPER");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Student))
            {
                CreateLicenseTypeButton(parent, "Student_License", "#LICENSE_STUDENT");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Group))
            {
                CreateLicenseTypeButton(parent, "Group_License", "#LICENSE_GROUP");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Individual))
            {
                CreateLicenseTypeButton(parent, "Single_User_License", "#LICENSE_INDIVIDUAL");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Perpetual))
            {
                CreateLicenseTypeButton(parent, "Perpetual_License", "#LICENSE_PERPETUAL");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Subscription))
            {
                CreateLicenseTypeButton(parent, "Subscription_License", "#LICENSE_SUBSCRIPTION");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Limited))
            {
                CreateLicenseTypeButton(parent, "Limited_License", "#LICENSE_LIMITED");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Commercial))
            {
                CreateLicenseTypeButton(parent, "Commercial_License", "#LICENSE_COMMERCIAL");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Beta))
            {
                CreateLicenseTypeButton(parent, "Beta_License", "#LICENSE_BETA");
            }

            if (m_LicenseManager.HasLicenseType(licenseData, LicenseType.Test))
            {
                CreateLicenseTypeButton(parent, "Test_License", "#LICENSE_TEST");
            }
        }

        /// <summary>
        /// The icon name is resolved through the icon provider, and the tooltip string is set as
        /// given.
        /// </summary>
        private void CreateLicenseTypeButton(VisualElement parent, string icon, string tooltip)
        {
            Button button = CreateButton(parent, icon, tooltip);
            button.clicked += () =>
            {
                Application.OpenURL(URL);
            };
        }
    
        private void AddLicense(IUITable table)
        {
            // Opens a single-selection picker that starts in the persistent data folder and
            // filters on the license extension. The callback receives the chosen paths.
            SFB.StandaloneFileBrowser.OpenFilePanelAsync("Add License", Application.persistentDataPath, "license", false, (paths) =>
             {
                 // An empty array means the picker returned no path, and nothing changes.
                 if (paths.Length == 0)
                 {
                     return;
                 }
 
                 // Backslashes are turned into forward slashes before the path is handed to the
                 // manager.
                 string licensePath = paths[0].Replace("\\", "/");
                 // The table is rebuilt only when the manager accepts the file. A rejected file
                 // leaves the table unchanged.
                 if (m_LicenseManager.TryAddLicenseFile(licensePath))
                 {
                     table.Clear();
                     AddEntries(table);
                 }
             });
        }
        
        private void AddActionButtons(VisualElement parent, LicenseFile licenseFile, IUITable table)
        {
            parent.style.flexDirection = FlexDirection.Row;
            // Asks the manager to open the file explorer with this row's license file selected.
            Button showFileButton = CreateButton(parent, "File", "#LICENSE_MANAGER_SHOW_LICENSE_FILE");
            showFileButton.clicked += () =>
            {
                m_LicenseManager.OpenExplorerWithLicenseFileSelected(licenseFile);
            };
                        
            Button deleteButton = CreateButton(parent, "DeleteAsset", "#LICENSE_MANAGER_DELETE_LICENSE_FILE");
            deleteButton.clicked += () =>
            {
                // The file is deleted only on yes. The table is then rebuilt from the licenses
                // that remain.
                m_PopupSystem.ShowYesNoPopup("Delete License File", "Do you want to delete this license file? This can't be undone!", () =>
                {
                    m_LicenseManager.DeleteLiceneseFile(licenseFile);
                    table.Clear();
                    AddEntries(table);
                });
            };
        }

        /// <summary>
        /// Shared 22x22 transparent icon button with a 3 px gap to its right sibling, used for both
        /// type badges and actions.
        /// </summary>
        private Button CreateButton(VisualElement parent, string icon, string tooltip)
        {
            Button button = m_ElementFactory.CreateButton(parent, "", ButtonStyles.kTransparent, "", "", m_IconProvider.GetIconByName(icon));
            button.style.width = 22f;
            button.style.height = 22f;
            button.style.marginRight = 3f;
            button.tooltip = tooltip;

            return button;
        }
    }
}
