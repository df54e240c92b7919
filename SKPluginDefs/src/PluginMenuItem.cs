/*
 * Holds a menu entry's display name and its numeric ID, defaulting to empty and zero.
 */
namespace SKPluginDefs
{
    public class PluginMenuItem
    {
        public string m_Name = "";
        public int    m_Id   = 0;
    }
}
