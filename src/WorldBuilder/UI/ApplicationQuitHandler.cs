/*
 * Asks the user to confirm quitting with a Yes/No popup, and only Yes is wired to
 * Application.Quit.
 */
using UnityEngine;

namespace WorldBuilder.UI
{
    public static class ApplicationQuitHandler
    {
        public static void Handle()
        {
            PopupButton[] popupButtons = new PopupButton[]
            {
                new PopupButton()
                {
                    label = "Yes",
                    type = PopupButtonType.Ok,
                    onClick = ExitApplication
                },
                new PopupButton()
                {
                    label = "No",
                    type = PopupButtonType.Cancel,
                }
            };

            // The popup system is found by a scene search on each call. When none exists, the
            // null-conditional call shows nothing and the application keeps running.
            GameObject.FindObjectOfType<PopupSystem>()?.ShowPopup("Quit", "Do you really want to quit?", popupButtons);
        }

        private static void ExitApplication()
        {
            Application.Quit();
        }
    }
}
