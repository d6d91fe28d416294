/*
 * Turns a ContextMenuInfo tree into native items inside the shell's menu. BuildContextMenu resets
 * the per-call state (the granted id range, the id counter and the two resource folders), then
 * walks the top-level items. InsertItem recurses into popups and gives ids depth-first, parent
 * before children, all from the one shared counter. LoadMenuBitmap turns each text item's icon
 * file into a 16x16 bitmap handle. The fields are only valid once BuildContextMenu has set them,
 * so InsertItem and LoadMenuBitmap must not run on their own.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.ContextMenuHandler.Interop;

namespace Ixviro.Cooltweak.ContextMenuHandler.v3_3_0
{
    /// <summary>
    /// Inserts a context menu tree into the shell's menu.
    /// </summary>
    public class ContextMenuBuilder
    {
        private readonly Handler handler;
        private readonly ContextMenuInfo menu;
        /// <summary>
        /// The id range the shell granted for the current call. It is overwritten on every
        /// BuildContextMenu.
        /// </summary>
        private uint idCmdFirst;
        private uint idCmdLast;
        /// <summary>
        /// The number of ids taken so far, which is also the offset the next item receives.
        /// </summary>
        private int commandCount;
        private string applicationResourcesDirectory;
        private string userResourcesDirectory;

        public ContextMenuBuilder(Handler handler, ContextMenuInfo menu)
        {
            this.handler = handler;
            this.menu = menu;
        }

        /// <summary>
        /// Inserts the menu items at <paramref name="iMenu"/>. Every item, popups and separators
        /// included, takes the next command id from <paramref name="idCmdFirst"/> and keeps its
        /// offset as <see cref="ContextMenuItemInfo.CommandIndex"/>, the value the shell hands
        /// back to InvokeCommand and GetCommandString.
        /// </summary>
        /// <returns>Returns the number of command ids used.</returns>
        public int BuildContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
        {
            // With CMF_DEFAULTONLY the shell only wants the default verb, so nothing is inserted
            // and 0 ids are reported.
            if ((uFlags & (uint)CMF.CMF_DEFAULTONLY) != 0)
                return 0;

            this.idCmdFirst = idCmdFirst;
            this.idCmdLast = idCmdLast;
            // Reset here so that every call numbers its items again from idCmdFirst.
            this.commandCount = 0;
            this.applicationResourcesDirectory = handler.ApplicationConfiguration.Application.ResourcesDirectory;
            this.userResourcesDirectory = handler.UserConfiguration.Preferences.ResourcesDirectory;

            var position = iMenu;

            foreach (var item in menu.Items)
            {
                // The position only moves on when an item was inserted, so a skipped item leaves
                // no gap.
                if (InsertItem(hmenu, position, item))
                    position++;
            }

            // The count includes separators, popups and nested items. For example, a popup with
            // two children gives 3.
            return commandCount;
        }

        private bool InsertItem(IntPtr hmenu, uint position, ContextMenuItemInfo item)
        {
            // Stops once the next id would pass idCmdLast. With first 100 and last 101, two items
            // get 100 and 101 and a third (102) is skipped. Every later item is skipped too,
            // because the counter no longer grows.
            if (idCmdFirst + (uint)commandCount > idCmdLast)
                return false;

            item.CommandIndex = commandCount;

            var info = new MENUITEMINFO
            {
                cbSize = Marshal.SizeOf(typeof(MENUITEMINFO)),
                fMask = MIIM.MIIM_FTYPE | MIIM.MIIM_ID,
                wID = idCmdFirst + (uint)commandCount
            };

            // Incremented before the children are inserted, so the children take the ids after
            // their popup's id.
            commandCount++;

            // A label of "-" makes a separator. It still uses up one id.
            if (item.InternalLabel == "-")
            {
                info.fType = MFT.MFT_SEPARATOR;
            }
            else
            {
                info.fType = MFT.MFT_STRING;
                info.fMask |= MIIM.MIIM_STRING;
                info.dwTypeData = item.Label;

                var bitmap = LoadMenuBitmap(item);

                if (bitmap != IntPtr.Zero)
                {
                    info.fMask |= MIIM.MIIM_BITMAP;
                    info.hbmpItem = bitmap;
                }

                if (item.Items.Count > 0)
                {
                    // Children are placed from position 0 in the new popup and share the counter,
                    // so their offsets continue the parent's numbering.
                    var subMenu = DllImports.CreatePopupMenu();
                    uint subPosition = 0;

                    foreach (var subItem in item.Items)
                    {
                        if (InsertItem(subMenu, subPosition, subItem))
                            subPosition++;
                    }

                    info.fMask |= MIIM.MIIM_SUBMENU;
                    info.hSubMenu = subMenu;
                }
            }

            // The item is inserted by position, not by id. On failure, the error set by the call
            // is raised as a Win32Exception.
            if (!DllImports.InsertMenuItem(hmenu, position, true, ref info))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return true;
        }

        /// <summary>
        /// Loads the item's icon as a 16x16 menu bitmap: <see cref="ContextMenuItemInfo.InternalIconPath"/>
        /// under the application resources, else the user's resolved icon path.
        /// </summary>
        private IntPtr LoadMenuBitmap(ContextMenuItemInfo item)
        {
            // A null application folder is treated as empty, so Path.Combine leaves the icon path
            // relative.
            var path = !string.IsNullOrEmpty(item.InternalIconPath)
                           ? Path.Combine(applicationResourcesDirectory ?? string.Empty, item.InternalIconPath)
                           : item.GetResolvedIconPath(applicationResourcesDirectory, userResourcesDirectory);

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return IntPtr.Zero;

            try
            {
                using (var image = Image.FromFile(path))
                using (var bitmap = new Bitmap(image, 16, 16))
                {
                    // GetHbitmap makes a separate GDI bitmap, so the handle stays valid after the
                    // using blocks dispose the managed images.
                    return bitmap.GetHbitmap(Color.FromArgb(0));
                }
            }
            catch (Exception ex)
            {
                // A load failure is traced and the item is shown without an icon, so the menu is
                // still built.
                Tracer.Error("Unable to load the menu icon " + path, ex, true);
                return IntPtr.Zero;
            }
        }
    }
}
