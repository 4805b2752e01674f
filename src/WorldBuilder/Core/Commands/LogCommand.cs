/*
 * Writes a text to the Unity console as a command. The static Log helper builds one and runs it
 * through the base Execute.
 */
using UnityEngine;

using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class LogCommand : Command
	{
		private string m_Text = "";

		public LogCommand(string text)
		{
			m_Text = text;
		}

		public static void Log(string text)
		{
			LogCommand command = new LogCommand(text);
			command.Execute();
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			Debug.Log(m_Text);
			return true;
		}
	}
}
