/*
 * Turns configured command mappings into keyboard shortcuts. On start, each serialized entry is
 * resolved to a command type in this assembly and registered. Registering builds and enables an
 * Input System action, and whenever that shortcut is performed the command system executes the
 * entry's type. Every registered entry, with or without a key, is kept in a list that callers read
 * as an array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.InputSystem;

namespace WorldBuilder.Core.Commands
{
	public class CommandMapper : MonoBehaviour, ICommandMapper
	{
		[Serializable]
		public struct MapEntry
		{
			public string Name;
			public string NameKey;
			public string DescriptionKey;
			public string CommandClassName;
			public string MainKey;
			public string Modifier1;
			public string Modifier2;
			public string VoiceCommand;
		}

		[SerializeField]
		private CommandSystem m_CommandSystem;

		[SerializeField]
		private MapEntry[] m_StandardMapEntries;

		private List<CommandMapEntry> m_RegisteredCommandMapEntries = new List<CommandMapEntry>();
		/// <summary>
		/// ToArray returns a new array, so callers cannot change the internal list through it.
		/// </summary>
		public CommandMapEntry[] RegisteredCommandMapEntries { get { return m_RegisteredCommandMapEntries.ToArray(); } }

		private void Start()
		{
			foreach (MapEntry mapEntry in m_StandardMapEntries)
			{
				// GetType returns null for a class name it cannot find in this assembly, which
				// makes Register throw for that entry.
				CommandMapEntry commandMapEntry = new CommandMapEntry(Assembly.GetExecutingAssembly().GetType(mapEntry.CommandClassName), mapEntry.NameKey, mapEntry.DescriptionKey, mapEntry.MainKey, mapEntry.Modifier1, mapEntry.Modifier2, mapEntry.VoiceCommand);
				Register(commandMapEntry);
			}
		}

		public void Register(CommandMapEntry entry, bool overrideExisting = false)
		{
			if (entry.CommandType == null)
			{
				throw new ArgumentException("Entry is null or CommandClassName is empty");
			}
			// An entry without a main key gets no input action but is still added to the list.
			if (!string.IsNullOrEmpty(entry.MainKey))
			{
				InputAction action = null;
				if (string.IsNullOrEmpty(entry.Modifier1) && string.IsNullOrEmpty(entry.Modifier2))
				{
					action = new InputAction(
							null,
							InputActionType.Button,
							binding: entry.MainKey);
				}
				else
				{
					action = new InputAction(
							null,
							InputActionType.Button);
					// Either modifier slot used alone yields a one-modifier composite. For
					// example, Modifier2 = ctrl with Modifier1 empty binds the same as Modifier1 =
					// ctrl.
					if (string.IsNullOrEmpty(entry.Modifier2))
					{
						action.AddCompositeBinding("OneModifier")
							.With("Modifier", entry.Modifier1)
							.With("Binding", entry.MainKey);
					}
					else if (string.IsNullOrEmpty(entry.Modifier1))
					{
						action.AddCompositeBinding("OneModifier")
							.With("Modifier", entry.Modifier2)
							.With("Binding", entry.MainKey);
					}
					else
					{
						action.AddCompositeBinding("TwoModifiers")
							.With("Modifier1", entry.Modifier1)
							.With("Modifier2", entry.Modifier2)
							.With("Binding", entry.MainKey);
					}
				}
				action.performed += context =>
				{
					m_CommandSystem.ExecuteCommand(entry.CommandType);
				};

				// The action does not fire until it is enabled.
				action.Enable();
			}

			// There is no duplicate check: registering the same entry twice lists it twice and
			// creates a second action.
			m_RegisteredCommandMapEntries.Add(entry);
		}
	}
}
