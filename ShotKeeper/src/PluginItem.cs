/*
 * Holds a plugin, null until assigned, and a list the constructor starts empty.
 */
using System.Collections;

using SKPluginDefs;

namespace ShotKeeper
{
	public class PluginItem
	{
		public ISKPlugin m_Plugin;
		public ArrayList m_Menuitems;

		public PluginItem()
		{
			m_Menuitems = new ArrayList();
		}
	}

}
