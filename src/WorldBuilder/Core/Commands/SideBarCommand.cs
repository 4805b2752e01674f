/*
 * Opens a named item of the side bar menu. The side bar's menu controller is searched for once and
 * kept in a static field shared by every instance.
 */
using UnityEngine;

using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Commands
{
	public class SideBarCommand : MenuCommand
	{
		private static MenuController m_SideBarMenuController;
		private static MenuController SideBarMenuController
		{
			get
			{
				if (m_SideBarMenuController == null)
				{
					m_SideBarMenuController = GameObject.FindAnyObjectByType<UISideBarController>().MenuController;
				}
				return m_SideBarMenuController;
			}
		}

		public SideBarCommand(string menuName) : base(SideBarMenuController, menuName)
		{
		}
	}
}
