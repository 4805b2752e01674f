/*
 * Runs editor commands and keeps their undo and redo history in two stacks. Commands run only
 * while a project is loaded, and during test mode only ToggleTestModeCommand gets through.
 * Commands that are not undoable run without history. Undoable ones are pushed when Do succeeds,
 * which clears the redo stack. An aggregate command can merge into the previous one of the same
 * type while that one is not complete, and any other undoable command marks it complete first. A
 * failed do, undo or redo returns the command to the stack it came from and shows an error popup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WorldBuilder.UI;
using WorldBuilder.Plugins;
using UnityEngine;

namespace WorldBuilder.Core.Commands
{
    public class CommandSystem : CommandSystemBase
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private PopupSystem m_PopupSystem;

        [SerializeField]
        private TestModeManager m_TestModeManager;

        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Both checks also require a loaded project, so the history cannot be used once no project
        /// is open.
        /// </summary>
        public bool CanUndo { get { return m_Commands.Count > 0 && IsProjectLoaded; } }
        public bool CanRedo { get { return m_UpperCommands.Count > 0 && IsProjectLoaded; } }

        private bool IsProjectLoaded { get { return ProjectManager.IsProjectLoaded; } }
        private bool IsTestModeRunning { get { return m_TestModeManager.IsTestModeActive; } }

        #endregion

        private Stack<UndoableCommand> m_Commands = new Stack<UndoableCommand>();
        private Stack<UndoableCommand> m_UpperCommands = new Stack<UndoableCommand>();

        public static void Undo()
        {
            ((CommandSystem)Instance).ExecuteUndo();
        }
        public static void Redo()
        {
            ((CommandSystem)Instance).ExecuteRedo();
        }

        public void ExecuteCommand(Type commandType)
        {
            var instance = Activator.CreateInstance(commandType) as Command;
            ExecuteCommand(instance);
        }

        /// <summary>
        /// The name is looked up with Assembly.GetType in the executing assembly, so it must
        /// include the namespace. Both string and Type variants create the command through its
        /// parameterless constructor.
        /// </summary>
        public void ExecuteCommand(string commandClassName)
        {
            var command = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType(commandClassName)) as Command;
            ExecuteCommand(command);
        }

        public override void ExecuteCommand(Command command)
        {
            if (command == null)
                return;

            if (!IsProjectLoaded)
                return;

            if (IsTestModeRunning)
            {
                if (!(command is ToggleTestModeCommand))  
                    return;
            }

            var undoableCommand = command as UndoableCommand;
            if (undoableCommand == null)
            {
                command.Do(m_ReferenceProvider);
                return;
            }

            var aggregateCommand = command as AggregateCommand;
            if (aggregateCommand != null)
            {
                // A merge needs the top of the stack to be an incomplete aggregate of the exact
                // same type that accepts the new one. When it merges, nothing is pushed and the
                // redo stack is kept.
                if (m_Commands.Count > 0
                    && m_Commands.Peek() is AggregateCommand lastCommand
                    && lastCommand.GetType() == command.GetType()
                    && !lastCommand.IsComplete
                    && lastCommand.TryCombine(m_ReferenceProvider, aggregateCommand))
                    return;
            }

            m_Commands.TryPeek(out UndoableCommand undoableCommandBase);

            var lastAggregateCommand = undoableCommandBase as AggregateCommand;
            // Closing the previous aggregate stops later commands from merging into it once
            // another command has come between them. This happens before Do, whatever Do returns.
            lastAggregateCommand?.MarkAsCompleted();

            if (undoableCommand.Do(m_ReferenceProvider))
            {
                m_Commands.Push(undoableCommand);
                // A new action makes the redo history invalid.
                m_UpperCommands.Clear();
            }
            else
            {
                m_PopupSystem.ShowErrorPopup($"Failed to execute command: {undoableCommand.GetType().Name}");
            }
        }

        public void ExecuteUndo()
        {
            if (!CanUndo) return;

            var command = m_Commands.Pop();

            if (command.Undo(m_ReferenceProvider))
            {
                m_UpperCommands.Push(command);
            }
            else
            {
                // A failed undo puts the command back on top, so the history is unchanged.
                m_Commands.Push(command);
                m_PopupSystem.ShowErrorPopup($"Failed to execute undo: {command.GetType().Name}");
            }
        }

        public void ExecuteRedo()
        {
            if (!CanRedo) return;

            var command = m_UpperCommands.Pop();

            if (command.Do(m_ReferenceProvider))
            {
                m_Commands.Push(command);
            }
            else
            {
                // A failed redo stays available for another try.
                m_UpperCommands.Push(command);
                m_PopupSystem.ShowErrorPopup($"Failed to execute redo: {command.GetType().Name}");
            }
        }
    }

}
