/*
 * Defines the plugin contract: receive the host object, list menu items, state the photo selection
 * needed, and handle clicks by item ID.
 */
using System;
using System.Collections;

namespace SKPluginDefs
{
    /// <summary>
    /// The long names are aliases for the short ones, so both spellings compare equal.
    /// </summary>
    public enum PluginPhotoNeeds { None , Single , Multible , SingleAndMultiple , NoPhotosNeeded = None , OnePhotoSelectedNeeded = Single , MultiplePhotosSelectedNeeded = Multible , OnePhotoSelectedOrMultiple = SingleAndMultiple }

    public interface ISKPlugin
    {
        void				Initialize	  ( object ShotKeeperApp );
        ArrayList			GetMenuItems  ();
        PluginPhotoNeeds	GetPhotoNeeds ();
        void				HandleMenuClick( int   ItemId    );
    }
}
