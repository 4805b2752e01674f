/*
 * Base for commands that open a named menu item on a given menu controller. The result is the
 * controller's own return value, or false when no controller was supplied.
 */
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Commands
{
	public abstract class MenuCommand : Command
	{
		private MenuController m_MenuController;
		private string m_MenuName = "";

		public MenuCommand(MenuController menuController, string menuName)
		{
			m_MenuController = menuController;
			m_MenuName = menuName;
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			if (m_MenuController == null)
			{
				return false;
			}

			return m_MenuController.OpenMenuItem(m_MenuName);
		}
	}
}
