/*
 * Builds the inspector panel for an image-collection screen. It first draws the shared screen
 * entries through the base view, then adds loop and auto-play on/off selections, a
 * display-interval field and previous/next image buttons. Each control's callback captures the
 * cast instance and passes the user's choice to that instance's Change or Set methods, so the
 * panel keeps no state of its own. The base rebuilds by clearing the window and calling the
 * virtual CreateInspectorEntries, so those rebuilds reach this override and redraw these entries
 * below the screen settings.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public class ImageCollectionScreenDataInspectorView : ScreenDataInspectorView
    {
        public override System.Type TypeOfDataComponent
        {
            get
            {
                return typeof(ImageCollectionScreenData);
            }
        }

        public ImageCollectionScreenDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ScreenData instance)
        {
            base.CreateInspectorEntries(window, referenceProvider, elementFactory, instance);

            // This is a direct cast, so an instance of any other ScreenData type throws
            // InvalidCastException here instead of yielding null.
            var imageCollectionScreenDataInstance = (ImageCollectionScreenData)instance;

            elementFactory.CreateLabel(window, "Loop", LabelStyles.InspectorEntryTitleMedium);

            var loopTabSelection = elementFactory.CreateInspectorTabSelection(window);
            loopTabSelection.Add("on", () => imageCollectionScreenDataInstance.ChangeIsLooping(true));
            loopTabSelection.Add("off", () => imageCollectionScreenDataInstance.ChangeIsLooping(false));
            // Index 0 is chosen when looping is on, which matches the order of the "on" then "off"
            // entries added above.
            loopTabSelection.SelectNoNotify(imageCollectionScreenDataInstance.IsLooping ? 0 : 1);

            elementFactory.CreateLabel(window, "AutoPlay", LabelStyles.InspectorEntryTitleMedium);

            // Unlike the loop selection, this one is also given the instance's
            // AutoPlaySignalConnector.
            var autoPlayTabSelection = elementFactory.CreateInspectorTabSelection(window, false, "", imageCollectionScreenDataInstance.AutoPlaySignalConnector);
            autoPlayTabSelection.Add("on", () => imageCollectionScreenDataInstance.SetAutoPlay(true));
            autoPlayTabSelection.Add("off", () => imageCollectionScreenDataInstance.SetAutoPlay(false));
            autoPlayTabSelection.SelectNoNotify(imageCollectionScreenDataInstance.AutoPlay ? 0 : 1);

            // Only the new value (y) is used; the first lambda argument is ignored.
            elementFactory.CreateInspectorFloatField(window, "Display Interval", imageCollectionScreenDataInstance.DisplayInterval, (x, y) =>
            {
                imageCollectionScreenDataInstance.ChangeDisplayInterval(y);
            });
            elementFactory.CreateSpaceVertical(window, 10);

            elementFactory.CreateLabel(window, "Image Sequence Controls", LabelStyles.InspectorEntryTitleMedium);
            CreateControlButtons(elementFactory, window, imageCollectionScreenDataInstance);

            elementFactory.CreateSpaceVertical(window, 10);
        }

        /// <summary>
        /// Lays out two rounded rows inside an invisible wrapper, one for previous and one for
        /// next. Each row pairs a button with its matching signal connector, and SpaceBetween
        /// pushes the button and the connector to opposite ends of the row.
        /// </summary>
        private void CreateControlButtons(IUIElementFactory elementFactory, VisualElement window, ImageCollectionScreenData imageCollectionScreenDataInstance)
        {
            var topContainer = elementFactory.CreateContainer(window, ContainerStyles.InvisibleContainer);

            var topButtonContainer = elementFactory.CreateContainer(topContainer, ContainerStyles.InspectorContainerRoundedBackground);
            topButtonContainer.style.justifyContent = Justify.SpaceBetween;

            var prevButton = elementFactory.CreateButton(topButtonContainer, "Previous Image", ButtonStyles.LightGreyButtonMedium);
            // The method group is subscribed directly, so a click calls PreviousImage on this same
            // instance with no extra handling.
            prevButton.clicked += imageCollectionScreenDataInstance.PreviousImage;
            elementFactory.CreateSignalConnector(topButtonContainer, imageCollectionScreenDataInstance.PreviousImageSignalConnector);

            elementFactory.CreateSpaceVertical(topContainer, 5);

            var bottomButtonContainer = elementFactory.CreateContainer(topContainer, ContainerStyles.InspectorContainerRoundedBackground);
            bottomButtonContainer.style.justifyContent = Justify.SpaceBetween;

            var nextButton = elementFactory.CreateButton(bottomButtonContainer, "Next Image", ButtonStyles.LightGreyButtonMedium);
            nextButton.clicked += imageCollectionScreenDataInstance.NextImage;
            elementFactory.CreateSignalConnector(bottomButtonContainer, imageCollectionScreenDataInstance.NextImageSignalConnector);
        }
    }
}
