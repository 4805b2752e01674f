using System;
using Daltavio.Environments.Runtime;

namespace WorldBuilder.Hopper
{
    /// <summary>What the logic reaches of the player that runs the world (in the builder: WorldBuilderHopperReference).</summary>
    public interface IHopperReference
    {
        IRig Rig { get; }

        void ChangeLocation(string VrmlFilePath);
        void ShowInfoPopup(string title, string message, params (string label, Action onClicked)[] buttons);
        void ShowWarningPopup(string title, string message, params (string label, Action onClicked)[] buttons);
        void ShowErrorPopup(string title, string message, params (string label, Action onClicked)[] buttons);
    }
}
