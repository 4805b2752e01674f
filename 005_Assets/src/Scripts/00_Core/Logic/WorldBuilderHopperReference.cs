using System;
using UnityEngine;
using Daltavio.Environments.Runtime;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;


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
            m_LogicRunner.SetRunTree(false);
            m_ReferenceProvider.PopupSystem.ShowOkPopup("Change Location", $"In a runtime environment, the location would now be changed to \"{VrmlFilePath}\". \nThe Logic system has been stopped now.");
        }

        public void ShowInfoPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
        }

        public void ShowWarningPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
        }

        public void ShowErrorPopup(string title, string message, params (string label, Action onClicked)[] buttons)
        {
        }
    }
}
