/*
 * Contract for popups: the message popups take a title and text or localization keys, the template
 * and empty popups return their VisualElement, and SetText and GetButton then act on a popup or
 * its buttons.
 */
using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Shows popups one after another (implemented by <see cref="PopupSystem"/>).
    /// </summary>
    public interface IPopupSystem
    {
        string InvalidInputPopupTitleLocalizationKey { get; }
        void ShowPopup(string title, string text, PopupButton[] buttons);
        void ShowOkPopup(string title, string text);
        void ShowOkPopupLocalized(string titleKey, string textKey);
        /// <summary>
        /// onNo defaults to null, so only the yes action is required.
        /// </summary>
        void ShowYesNoPopup(string title, string text, Action onYes, Action onNo = null);
        void ShowErrorPopup(string text);
        void ShowInvalidInputPopup(string valueName);
        VisualElement ShowTemplatePopup(string title, VisualTreeAsset template, PopupButton[] buttons);
        VisualElement ShowEmptyPopup(string title, PopupButton[] buttons, string text = "", Action onClose = null);
        void SetText(VisualElement popupWindow, string text);
        Button GetButton(string buttonName);
    }
}
