/*
 * Implements IHopperReference for the world builder. A location change stops the logic tree and
 * tells the user which file would be loaded, without loading anything. The three popup methods
 * differ only in the button style they pass to a shared helper, which forwards to the popup system
 * of the serialized reference provider. Both serialized fields must be assigned in the inspector,
 * because no method checks them for null.
 */
using System;
using UnityEngine;
using Daltavio.Environments.Runtime;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;
using WorldBuilder.UI;


namespace WorldBuilder.Hopper
{
    public class WorldBuilderHopperReference : MonoBehaviour, IHopperReference
    {
        [SerializeField]
        LogicRunner m_LogicRunner;

        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        public IRig Rig { get; private set; }

        public void ChangeLocation(string VrmlFilePath)
        {
            // The logic tree is stopped before the notice appears, so no logic keeps running while
            // it is on screen.
            m_LogicRunner.SetRunTree(false);
            m_ReferenceProvider.PopupSystem.ShowOkPopup("Change Location", $"In a runtime environment, the location would now be changed to \"{VrmlFilePath}\". \nThe Logic system has been stopped now.");
        }

        public void ShowInfoPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
            ShowPopup(title, message, PopupButtonType.Primary, buttons);
        }

        public void ShowWarningPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
            ShowPopup(title, message, PopupButtonType.Warning, buttons);
        }

        public void ShowErrorPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
            ShowPopup(title, message, PopupButtonType.Error, buttons);
        }

        private void ShowPopup(string title, string message, PopupButtonType type, (string label, Action onClicked)[] buttons)
        {
            // Every button in one popup gets the same style type, and each tuple's label and
            // callback are copied into a PopupButton. An empty buttons array yields a popup with
            // no buttons.
            m_ReferenceProvider.PopupSystem.ShowPopup(title, message, Array.ConvertAll(buttons, button => new PopupButton { type = type, label = button.label, onClick = button.onClicked }));
        }
    }
}
