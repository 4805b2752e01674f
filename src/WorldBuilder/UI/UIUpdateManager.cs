/*
 * Shows an update window that lists the main product and each plugin product from the update
 * manager. Each entry shows installed and latest-release details, install and changelog buttons,
 * and a collapsible list of all release, beta and test versions. Awake hides the document root and
 * keeps its first child as the content root. Show builds a fresh window into that child and
 * reveals the root; Hide clears the child and hides the root, so every Show rebuilds from current
 * data. An install hands the chosen version to the update manager and, if a process comes back, a
 * coroutine overlays a progress window that polls the process once per frame.
 */
using Daltavio.Processes;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;
using WorldBuilder.VersionManagment;

namespace WorldBuilder.UI
{
   public class UIUpdateManager : MonoBehaviour
   {
      [SerializeField]
      private UpdateManager m_UpdateManager = null;
      [SerializeField]
      private UIElementFactory m_ElementFactory = null;
      [SerializeField]
      private PopupSystem m_PopupSystem;
      [SerializeField]
      private UIDocument m_Document = null;

      [SerializeField]
      private IconProvider m_IconProvider = null;

      /// <summary>
      /// First child of the document root, taken in Awake. Show fills it and Hide empties it, so
      /// Show relies on Awake having run first.
      /// </summary>
      private VisualElement m_ContentRoot;

      private const string LABEL_STYLE = "update-manager-entry-info-label";
      private const string TITLE_STYLE = "update-manager-entry-info-title";
      private const string VALUE_STYLE = "update-manager-entry-info-text-standard";


      private void Awake()
      {
         m_Document.rootVisualElement.style.display = DisplayStyle.None;
         var root = m_Document.rootVisualElement;
         // This needs the document's root to have at least one child when the component wakes.
         m_ContentRoot = root[0];
      }


      public void Show()
      {
         var window = m_ElementFactory.CreateWindow(m_ContentRoot, WindowStyles.Canvas | WindowStyles.Maximize, "", true);
         window.style.width = 1250;
         window.style.height = 850;

         // Indexing assumes the window from CreateWindow has its header as child 0 and its content
         // area as child 1.
         var header = window[0];
         header.style.height = 90;
         var headerContainer = m_ElementFactory.CreateContainer(header, ContainerStyles.HorizontalContainer, "", "");
         m_ElementFactory.CreateLabel(headerContainer, "Update Manager", LabelStyles.heading, "", "");
         m_ElementFactory.CreateSpaceHorizontal(headerContainer, 0);
         m_ElementFactory.CreateHelpButton(headerContainer, "world-builder-update-manager", HelpButtonStyles.standard, "", true);
         var closeButton = m_ElementFactory.CreateButton(headerContainer, "", ButtonStyles.IconButton, "", "", m_IconProvider.GetIconByName("Close2"));
         // Hide clears the content root, so closing throws this window away; the next Show builds
         // a new one.
         closeButton.clicked += () => Hide();


         var content = window[1];
         content.style.flexGrow = 1;
         content.style.flexShrink = 0;
         FillConentArea(content);

         m_Document.rootVisualElement.style.display = DisplayStyle.Flex;
      }

      private void Hide()
      {
         m_ContentRoot.Clear();
         m_Document.rootVisualElement.style.display = DisplayStyle.None;
      }

      private void SwitchUpdateArea(VisualElement hideElement, VisualElement showElement)
      {
         hideElement.style.display = DisplayStyle.None;
         showElement.style.display = DisplayStyle.Flex;
      }

      private void FillConentArea(VisualElement area)
      {
         var scrollView = m_ElementFactory.CreateScrollView(area, ScrollViewMode.Vertical, ScrollViewStyles.noBorder, "", "");
         scrollView.style.flexGrow = 1;
         scrollView.style.height = 600 + 16;
         scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
         // The main product's entry comes first, then one entry per plugin product in list order.
         // A null product yields no entry and is skipped.
         var worldBuilderEntry = AddProductEntry(m_UpdateManager.WorldBuilderUpdateableProduct, true);
         if (worldBuilderEntry != null) scrollView.Add(worldBuilderEntry);

         foreach(var product in m_UpdateManager.PluginsUpdateableProductList)
         {
            var entry = AddProductEntry(product, false);
            if (entry != null) scrollView.Add(entry);
         }
      }

      /// <summary>
      /// Builds an outer element that holds a coloured background and, under it, the hidden
      /// all-versions box. The background holds the header and installed block, a vertical
      /// separator, and the latest-release column with its buttons. Returns null for a null
      /// product.
      /// </summary>
      private VisualElement AddProductEntry(UpdateableProduct product, bool isWorldBuilder)
      {
         if (product == null) return null;
         var entryBackground = new VisualElement()
         {
            style = { marginBottom  = 15 }
         };
         var backgroundColor = new VisualElement();
         backgroundColor.AddToClassList("update-manager-entry");
         entryBackground.Add(backgroundColor);

         var mainContainer = m_ElementFactory.CreateContainer(backgroundColor, ContainerStyles.VerticalContainer | ContainerStyles.ClearBackground | ContainerStyles.Border, "", "");

         var header = m_ElementFactory.CreateContainer(mainContainer, ContainerStyles.HorizontalContainer, "", "");
         header.style.marginBottom = 3;
         var logo = new VisualElement();
         logo.AddToClassList("update-manager-entry-icon");
         header.Add(logo);
         if (isWorldBuilder)
         {
            logo.style.backgroundImage = m_IconProvider.GetIconByName("WB_Icon");
         }
         else
         {
            logo.style.backgroundImage = m_IconProvider.GetIconByName("Plugin");
         }

         var header_infobox = m_ElementFactory.CreateContainer(header, ContainerStyles.ClearBackground, "", "");
         header_infobox.AddToClassList("update-manager-entry-info-block");
         header_infobox.style.height = 80;
         header_infobox.style.marginLeft = 3;
         // 128 * 3 gives a fixed info block width of 384.
         header_infobox.style.width = 128 * 3;

         AddLabel(header_infobox, "Product:", LABEL_STYLE);
         AddLabel(header_infobox, product.ProductName, TITLE_STYLE);


         var currentVersionContainer = m_ElementFactory.CreateContainer(mainContainer, ContainerStyles.ClearBackground, "", "");
         currentVersionContainer.AddToClassList("update-manager-entry-info-block");
         
         AddLabel(currentVersionContainer, "Installed:", LABEL_STYLE);
         var currentVersionInfo = m_ElementFactory.CreateContainer(currentVersionContainer, ContainerStyles.HorizontalContainer, "", "");
         // Three horizontal boxes of width 150 sit side by side. Each AddInfoBox call gives the
         // box before it a right margin, so only the last box has none.
         AddInfoBox(currentVersionInfo, "Version:", product.InstalledVersion.Version, 150, true);
         AddInfoBox(currentVersionInfo, "Release Type:", product.InstalledVersion.ReleaseType.ToString(), 150, true);
         AddInfoBox(currentVersionInfo, "Release Date:", product.InstalledVersion.ReleaseDate.ToShortDateString(), 150, true);

         m_ElementFactory.CreateSeperatorVertical(backgroundColor);

         var latestVersionContainer = m_ElementFactory.CreateContainer(backgroundColor, ContainerStyles.VerticalContainer | ContainerStyles.ClearBackground | ContainerStyles.FlexContainer, "", "");
         latestVersionContainer.style.flexGrow = 1;
         latestVersionContainer.style.flexShrink = 0;

         var latestVersionInfo = m_ElementFactory.CreateContainer(latestVersionContainer, ContainerStyles.VerticalContainer | ContainerStyles.ClearBackground, "", "");
         latestVersionInfo.AddToClassList("update-manager-entry-info-block");
         var infoWidth = 250;
         AddLabel(latestVersionInfo, "Latest Release:", LABEL_STYLE);
         var scaler = m_ElementFactory.CreateSpaceVertical(latestVersionInfo, 0);
         AddInfoBox(latestVersionInfo, "Version:", product.LastReleaseVersion.Version, infoWidth, false);
         AddInfoBox(latestVersionInfo, "Release Date:", product.LastReleaseVersion.ReleaseDate.ToShortDateString(), infoWidth, false);

         var latestVersionOptions = m_ElementFactory.CreateContainer(latestVersionContainer, ContainerStyles.ClearBackground, "", "");
         latestVersionOptions.AddToClassList("update-manager-entry-info-block");
         latestVersionOptions.style.flexGrow = 1;
         latestVersionOptions.style.flexShrink = 0;
         latestVersionOptions.style.marginLeft = 15;
         var installButton = m_ElementFactory.CreateButton(latestVersionOptions, "Install Version", ButtonStyles.primaryButton, "", "");
         installButton.style.marginLeft = 5;
         installButton.style.marginRight = 5;
         installButton.style.marginTop = 5;
         // The lambda reads LastReleaseVersion when clicked, not when the entry was built.
         installButton.clicked += () => InstallVersion(product.LastReleaseVersion);
         // Install is disabled when the latest release equals the installed one. The == here is
         // reference equality unless UpdateData overloads it.
         installButton.SetEnabled(product.LastReleaseVersion != product.InstalledVersion);

         var useLatestButton = m_ElementFactory.CreateButton(latestVersionOptions, "Show Changelog", ButtonStyles.secondary, "", "");
         useLatestButton.style.marginTop = 10;
         useLatestButton.style.marginBottom = 10;
         useLatestButton.style.marginLeft = 5;
         useLatestButton.style.marginRight = 5;
         useLatestButton.clicked += () => ShowChangelog(product.LastReleaseVersion);


         var showAllVersions = m_ElementFactory.CreateButton(latestVersionOptions, "Expand/Collapse Versions", ButtonStyles.secondary, "", "");
         showAllVersions.style.marginLeft = 5;
         showAllVersions.style.marginRight = 5;
         var allVersionsBox = CreateAllVersionsBox(product);
         allVersionsBox.style.display = DisplayStyle.None;
         entryBackground.Add(allVersionsBox);
         // The box starts hidden, so the first click shows it and each later click flips it back
         // and forth.
         showAllVersions.clicked += () => allVersionsBox.style.display = (allVersionsBox.style.display == DisplayStyle.None ? DisplayStyle.Flex : DisplayStyle.None);
         return entryBackground;
      }

      /// <summary>
      /// Lists releases, then betas, then test versions, each in source order. The entry equal to
      /// the installed version gets a disabled install button.
      /// </summary>
      private VisualElement CreateAllVersionsBox(UpdateableProduct product)
      {
         var mainContainer = new VisualElement();
         mainContainer.AddToClassList("update-manager-entry-all-versions");

         foreach (UpdateData releaseData in product.ReleaseVersions)
         {
            CreateAllVersionsEnty(mainContainer, releaseData, releaseData == product.InstalledVersion);
         }

         foreach (var releaseData in product.BetaVersions)
         {
            CreateAllVersionsEnty(mainContainer, releaseData, releaseData == product.InstalledVersion);
         }

         foreach (var releaseData in product.TestVersions)
         {
            CreateAllVersionsEnty(mainContainer, releaseData, releaseData == product.InstalledVersion);
         }
         return mainContainer;
      }

      private void CreateAllVersionsEnty(VisualElement parent, UpdateData updateData, bool isInstalled)
      {
         var mainContainer = m_ElementFactory.CreateContainer(parent, ContainerStyles.HorizontalContainer | ContainerStyles.ClearBackground, "", "");
         mainContainer.AddToClassList("update-manager-entry-info-block");
         
         AddInfoBox(mainContainer, "Version:", updateData.Version, 160, true);
         AddInfoBox(mainContainer, "Release Type:", updateData.ReleaseType.ToString(), 160, true);
         AddInfoBox(mainContainer, "Release Date:", updateData.ReleaseDate.ToShortDateString(), 160, true);

         var optionContainer = m_ElementFactory.CreateContainer(mainContainer, ContainerStyles.HorizontalContainer | ContainerStyles.ClearBackground, "", "");
         optionContainer.AddToClassList("update-manager-entry-info-block-simple");

         optionContainer.style.flexShrink = 1;
         optionContainer.style.flexGrow = 1;
         optionContainer.style.marginLeft = 3;

         optionContainer.style.paddingBottom = 10;
         optionContainer.style.paddingTop = 10;
         optionContainer.style.paddingLeft = 10;
         optionContainer.style.paddingRight = 10;

         var showChangelogButton = m_ElementFactory.CreateButton(optionContainer, "Show Changelog", ButtonStyles.secondary, "", "");
         showChangelogButton.style.flexShrink = 1;
         showChangelogButton.style.flexGrow = 1;
         showChangelogButton.style.marginRight = 10;
         showChangelogButton.clicked += () => ShowChangelog(updateData);

         var chooseVersionButton = m_ElementFactory.CreateButton(optionContainer, "Install Version", ButtonStyles.primaryButton, "", "");
         chooseVersionButton.style.flexShrink = 1;
         chooseVersionButton.style.flexGrow = 1;
         chooseVersionButton.clicked += () => InstallVersion(updateData);
         chooseVersionButton.SetEnabled(!isInstalled);
      }

      /// <summary>
      /// Before appending, the element last added to the parent gets a 3-pixel right margin
      /// (horizontal) or bottom margin (vertical). This spaces consecutive boxes without a trailing
      /// margin: with three boxes, the first two get the margin. The previous child can be any
      /// element, such as a label added earlier.
      /// </summary>
      private void AddInfoBox(VisualElement parent, string label, string value, int width, bool isHorizontal)
      {
         if (parent.childCount != 0)
         {
            if (isHorizontal)
               parent[parent.childCount - 1].style.marginRight = 3;
            else
               parent[parent.childCount - 1].style.marginBottom = 3;

         }
         var infoWidth = width;
         var container = new VisualElement();
         parent.Add(container);
         container.AddToClassList("update-manager-entry-info-block-simple");
         container.style.width = infoWidth;
         AddLabel(container, label, LABEL_STYLE);
         AddLabel(container, value, VALUE_STYLE);
      }

      private void AddLabel(VisualElement parent, string text, string style)
      {
         Label label = new Label();
         parent.Add(label);
         label.text = text;
         label.AddToClassList(style);
      }

      private void ShowChangelog(UpdateData data)
      {
         // A null or empty changelog is replaced by an italic placeholder; the tags rely on the
         // popup rendering rich text.
         string changelog = string.IsNullOrEmpty(data.ChangeLog) ? "<i>No changelog found!</i>" : data.ChangeLog;
         m_PopupSystem.ShowOkPopup("Changelog", changelog);
      }

      private void InstallVersion(UpdateData data)
      {
         var process = m_UpdateManager.InstallVersion(data);
         // A null process means the install could not be started, so the user gets an error popup
         // and no progress window opens.
         if (process != null)
         {
            this.StartCoroutine(InstallerDownloadProcessCoroutine(process));
         }
         else
         {
            m_PopupSystem.ShowErrorPopup("Unfortunatly there was an issue with starting the install process!");
         }
      }

      /// <summary>
      /// Adds a blocker with a progress window on top of the content root, then rewrites its text
      /// each frame until the process reports it has finished. With "P2", a Progress of 0.4567
      /// reads about 45.67%, with format depending on culture. The blocker stays attached until
      /// Hide clears the content root.
      /// </summary>
      private IEnumerator InstallerDownloadProcessCoroutine(Process process)
      {
         var backgroundBlocker = new VisualElement();
         backgroundBlocker.AddToClassList("background-blocker");
         m_ContentRoot.Add(backgroundBlocker);

         var window = m_ElementFactory.CreateWindow(backgroundBlocker, WindowStyles.Component, "", true);
         var header = m_ElementFactory.CreateLabel(window, "Downloading update", LabelStyles.subHeading1, "", "");
         var infoText = m_ElementFactory.CreateLabel(window, "", LabelStyles.standard, "", "");
         while (!process.IsFinished())
         {
            infoText.text = "Download update: " + process.Progress.ToString("P2") + " complete";
            // Yielding null resumes the loop on the next frame, so polling never blocks the main
            // thread.
            yield return null;
         }
         // The final text always reads 100.00%, whatever Progress last held.
         var downloadPro = 1f;
         infoText.text = "Download update: " + downloadPro.ToString("P2") + " complete";
      }
   }
}
