/*
 * A Unity UI Toolkit developer dashboard that starts hidden and has three parts: a log view fed by
 * Application.logMessageReceived, a command box, and a list of running processes with progress
 * bars driven by ProcessManager events. Start finds the elements and wires all events. Setup
 * builds the command table and the CSharpRepl from a PluginProvider. Every command except "help"
 * and "clear" goes to m_Repl, so Setup must run before other commands are used. Showing or hiding
 * runs a coroutine that briefly keeps incoming logs out of the scroll view while the display style
 * flips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
  public class UIDeveloperDashboardController : MonoBehaviour
  {
    /// <summary>
    /// One row per process reported by OnProcessAdded, removed on OnProcessFinished; it pairs each
    /// process with its UI row so progress updates can reach the right bar.
    /// </summary>
    private List<ProcessEntryData> m_ProcessEntries = new List<ProcessEntryData>();
    
    // Buttons
    private const string COMMAND_TEXT_FIELD_NAME = "CommandTextField";
    /// <summary>
    /// These strings must match element names in the document's UXML; Q returns null for an unknown
    /// name, and the subscriptions in Start would then throw.
    /// </summary>
    private const string COMMAND_EXECUTE_BUTTON_NAME = "CommandExecuteButton";
    private const string COMMAND_USE_MUlTILINE_TOGGLE_NAME = "UseMultilineToggle";
    private const string COMMAND_LOAD_SCRIPT_BUTTON_NAME = "LoadScriptFileButton";
    
    private const string LOG_SCROLL_VIEW_NAME = "LogScrollView";
    private const string LOG_TYPE_LABEL_NAME = "LogTypeLabel";
    private const string LOG_STACK_LABEL_NAME = "LogStackLabel";
    private const string LOG_CLEAR_BUTTON_NAME = "ClearButton";
    private const string LOG_SHOW_LOGFILE_BUTTON_NAME = "ShowLogfileButton";
    private const string LOG_COMMAND_LABEL_NAME = "CommandLabel";
    
    private const string PROCESSES_SCROLL_VIEW_NAME = "ProcessesScrollView";

    private ScrollView m_ProcessesScrollView;
    private VisualElement m_Root;
    private ScrollView m_LogScrollView;
    private TextField m_CommandTextField;
    private CSharpRepl m_Repl;
    
    private Toggle m_UseMultilineToggle;
    /// <summary>
    /// True only for the frames in which ToggleDashboard flips visibility; HandleLog checks it
    /// before adding entries.
    /// </summary>
    private bool m_ScrollViewAddingDeactivated = false;
    
    /// <summary>
    /// Maps each command class's simple type name to its type; filled by Setup and listed by the
    /// help command.
    /// </summary>
    private Dictionary<string, Type> m_Commands = new Dictionary<string, Type>();
    
    [SerializeField] private UIDocument m_Document;
    [SerializeField] private ProcessManager m_ProcessManager;
    [SerializeField] private VisualTreeAsset m_LogEntryTemplate;
    [SerializeField] private VisualTreeAsset m_LogCommandEntryTemplate;
    [SerializeField] private VisualTreeAsset m_ProcessEntryTemplate;
    
    private void Start()
    {
      // The document is enabled so rootVisualElement exists, but the root is hidden, so the
      // dashboard stays closed until ToggleDeveloperDashboard is called.
      m_Document.enabled = true;
      m_Root = m_Document.rootVisualElement;
      m_Root.style.display = DisplayStyle.None;
      m_ProcessesScrollView = m_Root.Q<ScrollView>(PROCESSES_SCROLL_VIEW_NAME);
    
      m_ProcessManager.OnProcessAdded += OnProcessStarted;
      m_ProcessManager.OnUpdateProgressUI += UpdateProcessProgressUI;
      m_ProcessManager.OnProcessFinished += OnProcessFinished;
      
      m_LogScrollView = m_Root.Q<ScrollView>(LOG_SCROLL_VIEW_NAME);
      
      var clearButton = m_Root.Q<Button>(LOG_CLEAR_BUTTON_NAME);
      clearButton.clicked += m_LogScrollView.Clear;
      
      var showLogFileButton = m_Root.Q<Button>(LOG_SHOW_LOGFILE_BUTTON_NAME);
      showLogFileButton.clicked += ShowLogFile;
      
      Application.logMessageReceived += HandleLog;
      m_CommandTextField = m_Root.Q<TextField>(COMMAND_TEXT_FIELD_NAME);
      // Enter runs the command only in single-line mode; in multiline mode it adds a newline and
      // only the execute button runs the text. m_UseMultilineToggle is assigned further down,
      // which works because key events arrive after Start has finished.
      m_CommandTextField.RegisterCallback<KeyDownEvent>(evt =>
      {
        if (evt.keyCode == KeyCode.KeypadEnter || evt.keyCode == KeyCode.Return)
        {
          if (!m_UseMultilineToggle.value)
          {
            ExecuteCommand(m_CommandTextField.value);
          }
        }
      });
      var commandExecuteButton = m_Root.Q<Button>(COMMAND_EXECUTE_BUTTON_NAME);
      commandExecuteButton.clicked += () =>
      {
        ExecuteCommand(m_CommandTextField.value);
      };
      
      m_UseMultilineToggle = m_Root.Q<Toggle>(COMMAND_USE_MUlTILINE_TOGGLE_NAME);
      m_UseMultilineToggle.RegisterValueChangedCallback(OnUseMultilineValueChanged);
      
      var loadScriptButton = m_Root.Q<Button>(COMMAND_LOAD_SCRIPT_BUTTON_NAME);
      loadScriptButton.clicked += () =>
      {
        // Opens a single-file picker for .cs files in the default projects folder; a cancelled
        // dialog gives an empty array, which is ignored.
        SFB.StandaloneFileBrowser.OpenFilePanelAsync("Load script", ProjectManager.DefaultProjectsFolder, "cs", false, paths =>
        {
          if (paths.Length == 0)
            return;
          LoadScript(paths[0]);
        });
      };
    }
    
    public void Setup(PluginProvider pluginProvider)
    {
      // Rebuilds the table on each call; Dictionary.Add throws if two command classes share a
      // simple name, even in different namespaces or assemblies.
      m_Commands.Clear();
      Type commandBaseType = typeof(Command);
      foreach (var assembly in pluginProvider.Assemblies)
      {
        foreach (Type type in Misc.AssemblyTypes.GetLoadableTypes(assembly))
        {
          // IsSubclassOf matches indirect subclasses but not Command itself; abstract types are
          // skipped.
          if (type.IsSubclassOf(commandBaseType) && !type.IsAbstract)
          {
            m_Commands.Add(type.Name, type);
          }
        }
      }
      
      // Create explicit allowed references
      var plugins = new List<AllowedReference>();
      foreach (var libraryLocation in pluginProvider.LibraryList)
      {
        plugins.Add(new AllowedReference(libraryLocation, true));
      }
      
      // A fresh REPL is made on each Setup, and the plugin libraries plus this assembly are
      // allowed before Init is called.
      m_Repl = new CSharpRepl();
      m_Repl.AllowedReferences.AddRange(plugins);
      m_Repl.AllowedReferences.Add(new AllowedReference(System.Reflection.Assembly.GetExecutingAssembly().Location, true));
      m_Repl.Init();
    }

    public void ToggleDeveloperDashboard()
    {
      StartCoroutine(ToggleDashboard());
    }

    private void ExecuteCommand(string command)
    {
      // Matching ignores case and trims spaces, newlines and tabs at both ends, so " Help\n"
      // becomes "help". Only help and clear empty the field. Other text goes to the REPL
      // unchanged, not lowercased, and stays in the field.
      var commandName = command.ToLower().Trim(' ', '\n', '\t');
      if (commandName == "help")
      {
        LogCommandList();
        m_CommandTextField.SetValueWithoutNotify("");
        return;
      }

      if (commandName.ToLower() == "clear")
      {
        m_LogScrollView.Clear();
        m_CommandTextField.SetValueWithoutNotify("");
        return;
      }

      m_Repl.Interpret(command);
    }
    
    private void HandleLog(string condition, string stackTrace, LogType type)
    {
      // Warnings go red or orange via rich-text color tags: Log shows only the message, Warning is
      // orange with its stack trace, and Error, Assert and Exception are red with theirs.
      if (IsCreateMonoBehaviourWithNewKeyWord(condition, type))
        return;
        
      var logEntry = m_LogEntryTemplate.Instantiate().Children().First();
      var logTypeLabel = logEntry.Q<Label>(LOG_TYPE_LABEL_NAME);
      var stackTraceLabel = logEntry.Q<Label>(LOG_STACK_LABEL_NAME);
      if (type == LogType.Log)
      {
        logTypeLabel.text = condition;
        stackTraceLabel.style.display = DisplayStyle.None;
      }
      else if (type == LogType.Warning)
      {
        logTypeLabel.text = $"<color=orange>{condition}</color>";
        stackTraceLabel.text = stackTrace;
      }
      else
      {
        logTypeLabel.text = $"<color=red>{condition}</color>";
        stackTraceLabel.text = stackTrace;
      }

      if (m_ScrollViewAddingDeactivated)
      {
        // During a toggle the entry is not added and is logged again as a warning. Unsubscribing
        // around that call keeps the warning from reentering HandleLog, so it reaches Unity's log
        // but not this view.
        Application.logMessageReceived -= HandleLog;
        Debug.LogWarning($"The following logEntry arriving in the frame of displaying dashboard couldn't be added to log scroll view: \n condition = {condition} \n stackTrace = {stackTrace}\n logType = {type.ToString()}" );
        Application.logMessageReceived += HandleLog;
        return;
      }
      
      m_LogScrollView.Add(logEntry);
      // Scrolling is scheduled so it runs after the new entry has been laid out.
      m_LogScrollView.schedule.Execute(() =>
      {
        m_LogScrollView.ScrollTo(logEntry);
      });
    }

    private void LogCommandList()
    {
      // Builds text such as "Command list:\nCount: 2\n\nFoo\nBar", in the dictionary's enumeration
      // order.
      var text = $"Command list:\nCount: {m_Commands.Count}\n";
      foreach (var command in m_Commands)
      {
        text += $"\n{command.Key}";
      }

      LogCommand(text);
    }

    private void LogCommand(string text)
    {
      var logEntry = m_LogCommandEntryTemplate.Instantiate().Children().First();
      var commandLabel = logEntry.Q<Label>(LOG_COMMAND_LABEL_NAME);
      commandLabel.text = text;

      m_LogScrollView.Add(logEntry);
      m_LogScrollView.schedule.Execute(() =>
      {
        m_LogScrollView.ScrollTo(logEntry);
      });
    }

    private void OnProcessStarted(Process process)
    {
      var entry = m_ProcessEntryTemplate.Instantiate().Children().First();
      entry.Q<Label>().text = process.Name;
      var progressBar = entry.Q<ProgressBar>();
      progressBar.value = 0f;
      m_ProcessesScrollView.Add(entry);

      var entryData = new ProcessEntryData()
      {
        Process = process,
        Root = entry,
        ProgressBar = progressBar
      };
      m_ProcessEntries.Add(entryData);
    }

    private void OnProcessFinished(Process process)
    {
      // Returning right after Remove stops the loop from going on over a changed list, which would
      // throw. A process with no row is ignored.
      foreach (var entry in m_ProcessEntries)
      {
        if (entry.Process == process)
        {
          m_ProcessesScrollView.Remove(entry.Root);
          m_ProcessEntries.Remove(entry);
          return;
        }
      }
    }
    
    private void UpdateProcessProgressUI()
    {
      // Copies each process's Progress straight into its bar's value with no scaling.
      foreach (var entry in m_ProcessEntries)
      {
        entry.ProgressBar.value = entry.Process.Progress;
      }
    }

    // Called from within a ChangeEvent.
    private void OnUseMultilineValueChanged(ChangeEvent<bool> evt)
    {
      // Multiline mode gives the field a fixed 400-pixel height; single-line mode goes back to
      // auto height.
      if (evt.newValue)
      {
        m_CommandTextField.multiline = true;
        m_CommandTextField.style.height = 400.0f;
      }
      else
      {
        m_CommandTextField.multiline = false;
        m_CommandTextField.style.height = new StyleLength(StyleKeyword.Auto);
      }
    }

    private void LoadScript(string path)
    {
      try
      {
        // The whole file is placed in the field without a change event and is not run. Read errors
        // are logged, so they show up in this view through HandleLog.
        var content = File.ReadAllText(path);
        m_CommandTextField.SetValueWithoutNotify(content);
      }
      catch (System.Exception e)
      {
        Debug.LogException(e);
      }
    }
    
    // This warning shows up on some machines only. This work-a-round filters these useless
    // warnings away.
    private bool IsCreateMonoBehaviourWithNewKeyWord(string condition, LogType type)
    {
      // Only warnings with this exact substring are dropped; other log types with the same text
      // are still shown.
      return type == LogType.Warning && condition.Contains("You are trying to create a MonoBehaviour using the 'new' keyword.");
    }
    
    private void ShowLogFile()
    {
      Debug.Log("Application.persistentDataPath" + Application.persistentDataPath);
      // The path is logged first, then Explorer opens it with forward slashes turned into
      // backslashes; explorer.exe exists only on Windows.
      var logFileLocation = Application.persistentDataPath.Replace("/", "\\");
      System.Diagnostics.Process.Start("explorer.exe", logFileLocation);
    }
    
    private IEnumerator ToggleDashboard()
    {
      // The steps are: block adding, wait one frame, flip display, schedule a scroll to the last
      // entry, wait another frame, then unblock. Logs that arrive in those frames are logged again
      // as warnings instead of shown.
      m_ScrollViewAddingDeactivated = true;
      
      yield return null;
      
      // Start set display to None, so the first toggle shows the dashboard and the next hides it.
      m_Root.style.display = m_Root.style.display == DisplayStyle.Flex ? DisplayStyle.None : DisplayStyle.Flex;
      if (m_Root.style.display == DisplayStyle.Flex && m_LogScrollView.childCount > 0 )
      {
        m_LogScrollView.schedule.Execute(() =>
        {
          // The layout is not yet recalculated, so it glitches a bit a few frames until it catch-ups with the layout.
          m_LogScrollView.ScrollTo(m_LogScrollView.Children().Last());
        });
      }

      // Give some time so that the log scroll-view is scrolled/rendered to the bottom. 
      yield return null;
      
      m_ScrollViewAddingDeactivated = false;
    }

    /// <summary>
    /// Links a process to its row root, which is removed when the process finishes, and to its
    /// progress bar, which is updated on each progress event.
    /// </summary>
    private class ProcessEntryData
    {
      public Process Process;
      public VisualElement Root;
      public ProgressBar ProgressBar;
    }
  }
}
