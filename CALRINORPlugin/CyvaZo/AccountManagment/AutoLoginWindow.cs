using System.Reflection;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>The window shown on the start screen while the plugin logs in with the stored credentials.</summary>
    public class AutoLoginWindow : UIWindow
    {
        /// <summary>
        /// This window has no buttons. It shows only the logo, the title and a fixed text, and the
        /// plugin closes it when the login process finishes, whatever the outcome.
        /// </summary>
        public AutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, Assembly assembly, string imageFilename, string title)
            : base(referenceProvider, parent, UIWindowTransitions.BottomSideTransition, WindowStyles.Padding | WindowStyles.AlignCenter, "AutoLoginWindow")
        {
            AccountWindowHelper.CreateLogo(referenceProvider, Content, assembly, imageFilename);
            referenceProvider.ElementFactory.CreateLabel(Content, title, LabelStyles.WindowTitle, "AutoLoginTitle");
            referenceProvider.ElementFactory.CreateLabel(Content, "Logging in ...", LabelStyles.Label, "AutoLoginText");
        }
    }
}
