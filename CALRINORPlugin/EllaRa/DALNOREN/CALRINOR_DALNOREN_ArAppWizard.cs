/*
 * Exposes a wizard, hidden from the wizard list, whose run process opens the AR app wizard window
 * and waits for it to close.
 */
using WorldBuilder.Plugins;
using Daltavio.Processes;
using UnityEngine.UIElements;
using System;
using UC = UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Nuro;
using UnityEngine.Networking;
using WorldBuilder.UI;
using WorldBuilder.Plugins.DesignTimePrefabs;
using Newtonsoft.Json;
using EllaRa.BackendCalls;
using WorldBuilder.Plugins.UI;
using IO = System.IO;
using WorldBuilder.Plugins.Project;
using EllaRa.UI;

namespace EllaRa.DALNOREN
{
    public class CALRINOR_DALNOREN_ArAppWizard : PluginBase, IWizard
    {
        public override PluginFeatureFlags Features => PluginFeatureFlags.HasWizard;
        
        public string WizardName => "CALRINOR_DALNOREN_ArAppWizard";

        public string WizardDescription => "DALNOREN wizard for generating and publishing of AR config file";

        public bool VisibleInWizardList => false;

        /// <summary>
        /// Each call builds a new process, and that process creates its own window when it runs.
        /// </summary>
        public Process CreateRunProcess(VisualElement root, Action onCancel = null)
        {
            return new CALRINOR_DALNOREN_ArAppWizardProcess(ReferenceProvider, root, onCancel);
        }
    }

    public class CALRINOR_DALNOREN_ArAppWizardProcess : Process
    {
        Action m_OnCancel;
        IReferenceProvider m_ReferenceProvider = null;
        VisualElement m_Parent = null;

        public CALRINOR_DALNOREN_ArAppWizardProcess(IReferenceProvider referenceProvider, VisualElement parent, Action onCancel) : base(null, null)
        {
            m_ReferenceProvider = referenceProvider;
            m_Parent = parent;
            m_OnCancel = onCancel;
        }

        protected override IEnumerator ProcessFunc()
        {
            UIWindow window = new CALRINOR_DALNOREN_ArAppWizardWindow(m_ReferenceProvider, m_Parent);
            window.Open();
            // Unity re-checks the condition every frame, so the coroutine resumes on the first
            // frame after the window has closed.
            yield return new UC.WaitWhile(() => window.IsOpen);
            // The cancel callback fires after every close, whether by the Close button or by
            // Escape, because the window reports no other outcome.
            m_OnCancel?.Invoke();
        }
    }
}
