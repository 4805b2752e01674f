/*
 * Builds modal popups from UXML templates and stacks them in one container element that Awake
 * looks up, so Awake must run before any Show call. Each Show method instantiates a template, adds
 * buttons and text, and appends the window to the container. The window is displayed only if it is
 * the sole child; later windows stay hidden until the earlier ones close. Open and close
 * animations come from toggling USS classes on the window and the container, with coroutines
 * delaying the open toggle by one frame and the removal by 0.75 seconds. The OK, yes/no, error and
 * invalid-input variants only build button arrays and localized strings for ShowPopup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Localization;

namespace WorldBuilder.UI
{
    public class PopupSystem : MonoBehaviour, IPopupSystem
    {
        /// <summary>
        /// The integer value of a button's type indexes this array, so the entry order must line up
        /// with those values. A type whose value falls outside 0 to 5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private readonly string[] m_ButtonStyles = new string[]
        {
            "button-standard-primary",
            "button-standard-secondary",
            "button-standard-confirm",
            "button-standard-warning",
            "button-standard-error",
            "button-standard-help",
        };
        
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIDocument m_MainDocument;
        [SerializeField] private String m_PopupContainerName;
        [SerializeField] private VisualTreeAsset popupTemplate;
        [SerializeField] private String m_ButtonContainerName;
        [SerializeField] private String m_TitleTextName;
        [SerializeField] private String m_TextName;
        [SerializeField] private VisualTreeAsset templatePopupTemplate;
        [SerializeField] private String m_TemplateContainerName;

        private ILocalizationSystem LocalizationSystem => m_ReferenceProvider.LocalizationSystem;
        
        /// <summary>
        /// Every popup window is a child of this element. Its child count decides whether a new
        /// window is shown at once and when the container's own transition class is toggled. It
        /// stays null until Awake runs.
        /// </summary>
        private VisualElement m_PopupContainer;
        /// <summary>
        /// This class is toggled on a window when the window is created and off again a frame
        /// later, or when ClosePopupCoroutine reveals it. It is toggled on once more when the
        /// window closes, so each toggle must pair with the class's current state.
        /// </summary>
        private const string POPUP_WINDOW_TRANSITION_NAME = "popup-window-transition";
        /// <summary>
        /// Toggled on the container when the first window is added and off when the last window has
        /// been removed.
        /// </summary>
        private const string POPUP_CONTAINER_TRANSITION_NAME = "popup-container-transition";
        private const string BASE_BUTTON_STYLE_NAME = "button-popup-base";

        private const string POPUP_TITLE_ERROR_KEY = "POPUP_TITLE_ERROR";
        private const string POPUP_BUTTON_OK_KEY = "POPUP_BUTTON_OK";
        private const string POPUP_BUTTON_YES_KEY = "POPUP_BUTTON_YES";
        private const string POPUP_BUTTON_NO_KEY = "POPUP_BUTTON_NO";

        private const string POPUP_TITLE_INVALID_INPUT_TITLE_KEY = "POPUP_TITLE_INVALID_INPUT";
        private const string POPUP_TITLE_INVALID_INPUT_TEXT_KEY = "POPUP_TITLE_INVALID_INPUT_TEXT";
        /// <summary>
        /// Parameter name passed to Localize so the invalid-input text can insert the value name.
        /// </summary>
        private const string POPUP_TITLE_INVALID_INPUT_VALUE_KEY = "VALUE_NAME";

        private void Awake()
        {
            m_PopupContainer = m_MainDocument.rootVisualElement.Q<VisualElement>(m_PopupContainerName);
        }

        /// <summary>
        /// Exposes the title key that ShowInvalidInputPopup localizes.
        /// </summary>
        public string InvalidInputPopupTitleLocalizationKey => POPUP_TITLE_INVALID_INPUT_TITLE_KEY;

        public void ShowPopup(String title, String text, PopupButton[] buttons)
        {
            var tempPopupWindow = popupTemplate.Instantiate();
            // Only the template's first child is used and moved into the popup container; the
            // wrapper returned by Instantiate is dropped.
            var popupWindow = tempPopupWindow.Children().First();

            var buttonContainer = popupWindow.Q<VisualElement>(m_ButtonContainerName);
            
            // Buttons are added from last to first, so the container holds them in reverse array
            // order. For { Yes, No } from ShowYesNoPopup, No is added before Yes.
            for (var i = buttons.Length - 1; i >= 0; i--)
            {
                var button = buttons[i];
                var newButton = new Button();
                newButton.text = button.label;
                // The label doubles as the element name, which is what GetButton searches for. Two
                // buttons with the same label share a name, and Q returns the first one.
                newButton.name = newButton.text;
                
                newButton.AddToClassList(BASE_BUTTON_STYLE_NAME);
                newButton.AddToClassList(m_ButtonStyles[((int)button.type)]);

                // The close handler is subscribed before onClick, so on the same click the close
                // coroutine starts before the caller's callback runs.
                if (button.onClickClosePopup)
                    newButton.clicked += () => ClosePopup(popupWindow, null);
                
                if (button.onClick != null)
                    newButton.clicked += button.onClick;

                buttonContainer.Add(newButton);
            }

            popupWindow.Q<Label>(m_TitleTextName).text = title;
            // The text is wrapped in a rich-text line-height tag; SetText and ShowEmptyPopup apply
            // the same wrapping.
            popupWindow.Q<Label>(m_TextName).text = "<line-height=120%>" + text + "</line-height>";

            m_PopupContainer.Add(popupWindow);

            popupWindow.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);

            // Only a window added to an empty container is displayed. A window added while others
            // are present stays hidden until ClosePopupCoroutine reveals it, and that includes
            // windows still waiting out their 0.75 second close.
            popupWindow.style.display = m_PopupContainer.childCount > 1 ? DisplayStyle.None : DisplayStyle.Flex;

            // The first window also switches on the container transition and schedules its own
            // open toggle for the next frame.
            if (m_PopupContainer.childCount == 1)
            {
                m_PopupContainer.ToggleInClassList(POPUP_CONTAINER_TRANSITION_NAME);
                StartCoroutine(TriggerOpenPopupTransitionCoroutine(popupWindow));
            }
        }

        public void ShowOkPopup(String title, String text)
        {
            var okButton = new PopupButton()
            {
                type = PopupButtonType.Secondary,
                label = LocalizationSystem.Localize(POPUP_BUTTON_OK_KEY)
            };
            ShowPopup(title, text, new[] { okButton });
        }
        
        /// <summary>
        /// Both keys are localized without parameters before they are passed on.
        /// </summary>
        public void ShowOkPopupLocalized(String titleKey, String textKey)
        {
            ShowOkPopup(LocalizationSystem.Localize(titleKey), LocalizationSystem.Localize(textKey));
        }

        /// <summary>
        /// onYes and onNo become the buttons' onClick handlers. Either may be null, in which case
        /// ShowPopup subscribes nothing for that button.
        /// </summary>
        public void ShowYesNoPopup(String title, String text, Action onYes, Action onNo = null)
        {
            var yesButton = new PopupButton()
            {
                type = PopupButtonType.Primary,
                label = LocalizationSystem.Localize(POPUP_BUTTON_YES_KEY),
                onClick = onYes,
            };

            var noButton = new PopupButton()
            {
                type = PopupButtonType.Secondary,
                label = LocalizationSystem.Localize(POPUP_BUTTON_NO_KEY),
                onClick = onNo
            };

            ShowPopup(title, text, new[] { yesButton, noButton });
        }

        /// <summary>
        /// The caller's text is shown as given, while the title and button label are localized; the
        /// button uses the error style.
        /// </summary>
        public void ShowErrorPopup(String text)
        {
            var okButton = new PopupButton()
            {
                type = PopupButtonType.Error,
                label = LocalizationSystem.Localize(POPUP_BUTTON_OK_KEY)
            };
            ShowPopup(LocalizationSystem.Localize(POPUP_TITLE_ERROR_KEY), text, new[] { okButton });
        }
        
        public void ShowInvalidInputPopup(string valueName)
        {
            // One trailing colon is dropped, so a field label such as "Width:" becomes "Width"
            // before it is inserted into the localized text. Only a single colon is removed, and a
            // null name throws.
            if (valueName.EndsWith(':'))
            {
                valueName = valueName.Substring(0, valueName.Length - 1);
            }

            var param = new Dictionary<string, string>();
            param.Add(POPUP_TITLE_INVALID_INPUT_VALUE_KEY, valueName);
            
            ShowOkPopup(LocalizationSystem.Localize(POPUP_TITLE_INVALID_INPUT_TITLE_KEY), LocalizationSystem.Localize(POPUP_TITLE_INVALID_INPUT_TEXT_KEY, param));
        }

        /// <summary>
        /// Unlike ShowPopup, this method has no body text. It places the first child of the given
        /// template into the element named m_TemplateContainerName and returns that child, so the
        /// caller can fill in and wire up the content.
        /// </summary>
        public VisualElement ShowTemplatePopup(String title, VisualTreeAsset template, PopupButton[] buttons)
        {
            var tempPopupWindow = templatePopupTemplate.Instantiate();
            var popupWindow = tempPopupWindow.Children().First();

            var buttonContainer = popupWindow.Q<VisualElement>(m_ButtonContainerName);

            for (var i = buttons.Length - 1; i >= 0; i--)
            {
                var buttonData = buttons[i];
                var button = new Button();
                button.text = buttonData.label;
                button.name = button.text;

                button.AddToClassList(BASE_BUTTON_STYLE_NAME);
                button.AddToClassList(m_ButtonStyles[((int)buttonData.type)]);

                if (buttonData.onClickClosePopup)
                    button.clicked += () => ClosePopup(popupWindow, null);

                // onClick is read when the button is clicked rather than when it is built, and a
                // null callback is skipped.
                button.clicked += () =>
                {
                    if (buttonData.onClick != null)
                        buttonData.onClick();
                };

                buttonContainer.Add(button);
            }

            popupWindow.Q<Label>(m_TitleTextName).text = title;

            var tempTemplate = template.Instantiate();
            var templateInstance = tempTemplate.Children().First();
            var container = popupWindow.Q<VisualElement>(m_TemplateContainerName);
            container.Add(templateInstance);

            m_PopupContainer.Add(popupWindow);

            popupWindow.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);

            popupWindow.style.display = m_PopupContainer.childCount > 1 ? DisplayStyle.None : DisplayStyle.Flex;

            if (m_PopupContainer.childCount == 1)
            {
                m_PopupContainer.ToggleInClassList(POPUP_CONTAINER_TRANSITION_NAME);
                StartCoroutine(TriggerOpenPopupTransitionCoroutine(popupWindow));
            }

            return templateInstance;
        }

        /// <summary>
        /// With empty text, the content-only template is used and sized to its content. With text,
        /// the standard popup template is used and its text label is filled. onClose runs only for
        /// buttons that close the popup, and the method returns the template container element for
        /// the caller to populate.
        /// </summary>
        public VisualElement ShowEmptyPopup(String title, PopupButton[] buttons, String text = "", Action onClose = null)
        {
            VisualElement popupWindow;
            if (String.IsNullOrEmpty(text))
            {
                var tempPopupWindow = templatePopupTemplate.Instantiate();
                popupWindow = tempPopupWindow.Children().First();
            }
            else
            {
                var tempPopupWindow = popupTemplate.Instantiate();
                popupWindow = tempPopupWindow.Children().First();
            }

            if (String.IsNullOrEmpty(text))
                popupWindow.style.width = StyleKeyword.Auto;
            
            var buttonContainer = popupWindow.Q<VisualElement>(m_ButtonContainerName);

            for (var i = buttons.Length - 1; i >= 0; i--)
            {
                var buttonData = buttons[i];
                var button = new Button();
                button.text = buttonData.label;
                button.name = button.text;

                button.AddToClassList(BASE_BUTTON_STYLE_NAME);
                button.AddToClassList(m_ButtonStyles[((int)buttonData.type)]);

                // onClose is passed through only in this method, and ClosePopup invokes it before
                // the close animation starts.
                if (buttonData.onClickClosePopup)
                    button.clicked += () => ClosePopup(popupWindow, onClose);

                button.clicked += () => buttonData.onClick?.Invoke();

                buttonContainer.Add(button);
            }

            popupWindow.Q<Label>(m_TitleTextName).text = title;
            if (!String.IsNullOrEmpty(text))
                popupWindow.Q<Label>(m_TextName).text = "<line-height=120%>" + text + "</line-height>";

            // The element is looked up in whichever template was chosen and returned without
            // content.
            var container = popupWindow.Q<VisualElement>(m_TemplateContainerName);

            m_PopupContainer.Add(popupWindow);

            popupWindow.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);

            popupWindow.style.display = m_PopupContainer.childCount > 1 ? DisplayStyle.None : DisplayStyle.Flex;

            if (m_PopupContainer.childCount == 1)
            {
                m_PopupContainer.ToggleInClassList(POPUP_CONTAINER_TRANSITION_NAME);
                StartCoroutine(TriggerOpenPopupTransitionCoroutine(popupWindow));
            }

            return container;
        }

        /// <summary>
        /// Queries the text label inside the given element and applies the same line-height
        /// wrapping as ShowPopup.
        /// </summary>
        public void SetText(VisualElement popupWindow, String text)
        {
            popupWindow.Q<Label>(m_TextName).text = "<line-height=120%>" + text + "</line-height>";
        }

        /// <summary>
        /// Searches every popup in the container, hidden ones included, and returns the first
        /// button whose name matches. Returns null before Awake has set the container.
        /// </summary>
        public Button GetButton(String buttonName)
        {
            if (m_PopupContainer == null) return null;

            return m_PopupContainer.Q<Button>(buttonName);
        }

        /// <summary>
        /// onClose runs immediately, before the window starts its close transition and before it is
        /// removed.
        /// </summary>
        private void ClosePopup(VisualElement element, Action onClose = null)
        {
            onClose?.Invoke();
            StartCoroutine(ClosePopupCoroutine(element));
        }

        private IEnumerator TriggerOpenPopupTransitionCoroutine(VisualElement element)
        {
            // Waiting one frame lets the window be styled once with the transition class before
            // the class is removed, so the change can animate instead of applying instantly.
            yield return null;
            element.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);
        }

        private IEnumerator ClosePopupCoroutine(VisualElement element)
        {
            element.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);

            // The window stays in the container for 0.75 seconds before removal, and during that
            // time it still counts toward childCount.
            yield return new WaitForSeconds(0.75f);

            m_PopupContainer.Remove(element);

            // The last remaining child is the most recently added one. With popups A, B and C
            // queued and A closed, C is shown before B.
            if (m_PopupContainer.childCount > 0)
            {
                var lastChild = m_PopupContainer.Children().Last();
                lastChild.style.display = DisplayStyle.Flex;
                // Removing the class that was toggled on at creation plays the open transition for
                // the revealed window.
                lastChild.ToggleInClassList(POPUP_WINDOW_TRANSITION_NAME);
            }
            else
            {
                // The container's transition class is toggled off once no popups remain.
                m_PopupContainer.ToggleInClassList(POPUP_CONTAINER_TRANSITION_NAME);
            }
        }
    }
}
