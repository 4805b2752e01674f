/*
 * Opens an asynchronous folder picker through StandaloneFileBrowser and passes the first chosen
 * path to the callback; nothing is invoked when no folder was chosen.
 */
using System;
using System.IO;
using UnityEngine.UIElements;
using SFB;
using WorldBuilder.Core.Localization;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle Path Panel element creation.
    /// </summary>
    public class UIPathPanelFactory
    {
        public void OpenFolderPathPanel(string title, string directory, Action<string> onPathSelected)
        {
            StandaloneFileBrowser.OpenFolderPanelAsync(title, directory, false, (path) => { if(path.Length > 0) onPathSelected?.Invoke(path[0]); });
        }        
    }
}
