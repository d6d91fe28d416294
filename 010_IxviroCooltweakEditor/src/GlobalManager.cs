using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CE = System.Environment;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Editor.Controls.Operators;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Medias.Tools;
using T = Ixviro.Cooltweak.Configuration.Translator;

namespace Ixviro.Cooltweak.Editor
{
    /// <summary>
    /// Static class that contains core functions for this editor.
    /// </summary>
    public static class GlobalManager
    {
        /// <summary>
        /// Default size of a shell menu icon.
        /// </summary>
        private const double ShellIconSize = 14d;

        /// <summary>
        /// Saves represented user setting to user local repository.
        /// </summary>
        /// <param name="settings">User settings to save</param>
        public static void SaveUserSettings(UserSettings settings)
        {
            ConfigurationManager.SaveUserSettings(settings, ConfigurationManager.Current.UserLocalConfigFilePath, true);
        }

        /// <summary>
        /// Adds a new child node to this node or ads a new command (if any to destination node's children and parent.
        /// </summary>
        /// <param name="destination">Source item where new node have to be added</param>
        /// <param name="label">Displayed label of new node</param>
        /// <param name="isLocalized">A value indicating whether it is localized or not</param>
        /// <param name="command">Command to add to parent and destination commands</param>
        public static ContextMenuItemControlVM AddNewContextMenuChild(ContextMenuItemControlVM destination, string label, bool isLocalized, CommandInfo command)
        {
            // Command is added if it has commands
            if (command.Id != Guid.Empty && ConfigurationManager.Current.User.Commands.Count(c => command.Id == c.Id) == 0)
            {
                ConfigurationManager.Current.User.Commands.Add(command);
                ApplicationStatistics.Editor.OperationCreatedCount += (uint)command.Operations.Count;
            }

            // Context menu item creation
            var info = new ContextMenuItemInfo { CommandId = command.Id };
            info.SetLabel(label, isLocalized);
            var item = new ContextMenuItemControlVM(destination.MenuContainer, info);

            // Context menu item creation/addition
            return GlobalManager.AddNewContextMenuChild(destination, item);
        }
        /// <summary>
        /// Adds a new child node to this node or ads a new command (if any to destination node's children and parent.
        /// </summary>
        /// <param name="destination">Destination item where new node have to be added</param>
        /// <param name="child">Item to add to destination item</param>
        public static ContextMenuItemControlVM AddNewContextMenuChild(ContextMenuItemControlVM destination, ContextMenuItemControlVM child)
        {
            // Returns the added child, or null when either argument is null or the paste rules
            // refuse it: same item, destination at maximum depth, or destination inside the
            // child's subtree.
            if (child == null || destination == null)
                return null;
            if (!IsContextMenuPasteAvailable(child, destination))
                return null;

            // A destination that already has children, or a folder without a command, simply
            // receives the child at the end of its list.
            if (destination.Items.Count > 0)
            {
                // just adding the new information to the end of children list
                destination.Items.Add(child);
                destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
            }
            else
            {
                if (destination.CommandId == Guid.Empty)
                {
                    // just adding the new information to the end of children list
                    destination.Items.Add(child);
                    destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
                }
                else if (destination.Parent != null) // it is possible that the associated destination is root
                {
                    // special case: destination has a command associated and its creating it's first child.
                    // In this case, we have to wrap current destination menu with a ghost menu.

                    // ghost menu creation
                    var ghostInfo = new ContextMenuItemInfo { CommandId = Guid.Empty };
                    // The ghost folder has no command and gets the default new-node label, passed
                    // as localized.
                    ghostInfo.SetLabel("ContextMenu_NewNodeDefaultLabel", true);
                    var ghost = new ContextMenuItemControlVM(destination.MenuContainer, ghostInfo);

                    // getting the index of current id in parent's children
                    int currentIndex = 0;
                    // Position of destination among its siblings, so the ghost can take its place.
                    foreach (var child2 in destination.Parent.Items)
                    {
                        if (child2.Id == destination.Id)
                            break;
                        currentIndex++;
                    }


                    // functions that are accessing the command, has to be updated.
                    destination.Parent.Items.Insert(currentIndex, ghost);
                    // Inserting before removing puts the ghost exactly where destination was. For
                    // parent [A, B, C] with B as destination, inserting at 1 gives [A, ghost, B,
                    // C], and removing B leaves [A, ghost, C].
                    destination.Parent.Items.Remove(destination);

                    // appending children tho ghost
                    ghost.Items.Add(destination);
                    ghost.Items.Add(child);


                    // Both the ghost and the new child are reported as created; destination is
                    // only re-parented.
                    destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, ghost);
                    destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
                }
            }


            // Folders and command entries are counted separately. This also runs for MoveInside,
            // which reuses this method.
            if (child.CommandId == Guid.Empty)
                ApplicationStatistics.Editor.MenuFolderCreatedCount ++;
            else
                ApplicationStatistics.Editor.MenuTweakCreatedCount++;

            return child;
        }
        /// <summary>
        /// Moves a specified item to a new source.
        /// </summary>
        /// <param name="source">Source item to move</param>
        /// <param name="destination">Destination item</param>
        /// <param name="move">Move type</param>
        /// <returns>A value indicating whether item is moved/copied or not</returns>
        public static bool MoveContextMenuItem(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, ContextMenuItemMoves move)
        {
            if (!IsContextMenuMoveAvailable(source, destination, move))
                return false;

            switch (move)
            {
                case ContextMenuItemMoves.MoveBefore:
                    // Every move detaches source first, so the destination index is read after
                    // removal. For [S, A, D], moving S before D gives [A, D], index 1, then [A, S,
                    // D].
                    source.Parent.Items.Remove(source);
                    int newIndex = destination.Parent.Items.IndexOf(destination);
                    destination.Parent.Items.Insert(newIndex, source);
                    break;
                case ContextMenuItemMoves.MoveInside:
                    source.Parent.Items.Remove(source);
                    // MoveInside goes through AddNewContextMenuChild, so a leaf destination with a
                    // command is wrapped in a ghost folder here as well.
                    GlobalManager.AddNewContextMenuChild(destination, source);
                    break;
                case ContextMenuItemMoves.MoveAfter:
                    source.Parent.Items.Remove(source);
                    int newBottomIndex = destination.Parent.Items.IndexOf(destination);
                    // One past destination places source just below it.
                    destination.Parent.Items.Insert(newBottomIndex + 1, source);
                    break;
            }


            ApplicationStatistics.Editor.MenuIsMoved = true;

            return true;
        }
        /// <summary>
        /// Empties the specified context menu
        /// </summary>
        /// <param name="menu">Menu to be emptied</param>
        public static void EmptyContextMenu(ContextMenuItemControlVM menu)
        {
            if (menu == null)
                return;

            // Deleting removes the child from Items, so the loop walks a snapshot of the entries
            // rather than a collection that changes underneath.
            foreach (var child in menu.Items.ToList())
            {
                DeleteContextMenuItem(child);
            }
        }
        /// <summary>
        /// Copy/Cut a specified item to a new source.
        /// </summary>
        /// <param name="source">Source item to copy</param>
        /// <param name="destination">Destination item</param>
        /// <param name="isCut">true to cut item to destination, false to copy only </param>
        public static void CopyContextMenuItem(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, bool isCut)
        {
            // Context menu tweak command clone
            if (source == null || destination == null)
                return;
            if (!IsContextMenuPasteAvailable(source, destination))
                return;

            // Without a source command, or when its Id matches no registered command, the copy
            // keeps the empty Id and becomes a folder.
            var newCommandInfo = new CommandInfo() { Id = Guid.Empty };
            if (source.CommandId != Guid.Empty)
            {
                CommandInfo sourceCommandInfo = ConfigurationManager.Current.User.Commands.Where(c => c.Id == source.CommandId).FirstOrDefault();
                if (sourceCommandInfo != null)
                {
                    // The clone is registered as its own entry in the user commands, and its
                    // operations count as created.
                    newCommandInfo = sourceCommandInfo.Clone(false);
                    ApplicationStatistics.Editor.OperationCreatedCount += (uint)newCommandInfo.Operations.Count;

                    ConfigurationManager.Current.User.Commands.Add(newCommandInfo);
                }
            }

            var info = source.ToContextMenuItemInfo().FlatClone();
            // The copied entry is bound to the clone's Id, not to the source command.
            info.CommandId = newCommandInfo.Id;
            var part = new ContextMenuItemControlVM(destination.MenuContainer, info);


            GlobalManager.AddNewContextMenuChild(destination, part);

            // Cut runs after the copy has been added, so the original is deleted only once its
            // copy is in place.
            if (isCut)
            {
                DeleteContextMenuItem(source);
                source.OnDelete();
            }

            ApplicationStatistics.Editor.MenuIsPasted = true;
        }
        /// <summary>
        /// Deletes a specified menu item and undercommands will be removed at the same time.
        /// Before calling, ensure that this item is deletable.
        /// </summary>
        /// <param name="menu">Menu to be removed</param>
        public static bool DeleteContextMenuItem(ContextMenuItemControlVM menu)
        {
            // The root, which has no parent, and entries not marked deletable are never removed;
            // the method returns false for them.
            if (menu.Parent != null && menu.IsDeletable)
            {
                bool success = true;
                // Children are deleted depth first, each removing its own command, before this
                // entry goes.
                foreach (var child in menu.Items.ToList())
                {
                    success &= DeleteContextMenuItem(child);
                }


                if (!success)
                    return false;

                // The entry's command goes with it and its operations count as removed; an Id with
                // no matching command is ignored.
                if (menu.CommandId != Guid.Empty)
                {
                    var command = ConfigurationManager.Current.User.Commands.Where(c => c.Id == menu.CommandId).FirstOrDefault();
                    if (command != null)
                    {
                        ApplicationStatistics.Editor.OperationRemovedCount += (uint)command.Operations.Count;
                        ConfigurationManager.Current.User.Commands.Remove(command);
                    }
                }


                // OnDelete runs while the entry is still attached to its parent; Unload runs after
                // it is detached.
                menu.OnDelete();
                menu.Parent.Items.Remove(menu);
                menu.Unload();
                ApplicationStatistics.Editor.MenuRemovedCount += 1;

                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks whether user can add a child to a menu or not using the item specified. Cannot create any new child if menu is root. Root node has no Mdata binding. 
        /// </summary>
        /// <param name="destination">Item where new node have to be added</param>
        public static bool IsContextMenuChildCreationAvailable(ContextMenuItemControlVM destination)
        {
            // A child may only be created under an entry whose Depth is below MaxContextMenuDepth.
            if (destination != null &&
                destination.Depth < ConfigurationManager.Current.Application.Application.MaxContextMenuDepth)
                return true;

            return false;
        }
        /// <summary>
        /// Checks whether user can copy it's context menu or not using the item specified. Cannot copy any root node which has no menus or drives defined.
        /// </summary>
        /// <param name="source">Item to be copied</param>
        public static bool IsContextMenuCopyAvailable(ContextMenuItemControlVM source)
        {
            if (source == null)
                return false;

            // Only non-root entries without children can be copied.
            return source.Depth > 0 && source.Items.Count == 0;
        }
        /// <summary>
        /// Checks whether user can paste a context menu on a destination menu. This does not check whether any conflict.
        /// </summary>
        /// <param name="source">Source item to check,</param>
        /// <param name="destination">Destination item to check.</param>
        public static bool IsContextMenuPasteAvailable(ContextMenuItemControlVM source,ContextMenuItemControlVM destination)
        {
            // Source and destination must differ, destination must be below the maximum depth, and
            // it must not lie inside source's subtree, which would make source its own ancestor.
            // Command conflicts are not checked here.
            if (source != null &&
                destination != null &&
                source.Id != destination.Id &&
                destination.Depth < ConfigurationManager.Current.Application.Application.MaxContextMenuDepth &&
                !destination.IsDescendantOf(source))
                return true;

            return false;
        }
        /// <summary>
        /// Checks whether user can move an item to another menu or not. 
        /// Cannot move same items to same place.
        /// Cannot be set as parent of self.
        /// </summary>
        /// <param name="source">Source item to check</param>
        /// <param name="destination">Destination item to check</param>
        /// <param name="move">How source item will be moved: after or before</param>
        public static bool IsContextMenuMoveAvailable(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, ContextMenuItemMoves move)
        {
            // Entries without a parent can neither be moved nor serve as destination, even for
            // MoveInside.
            if (source == null || source.Parent == null || destination == null || destination.Parent == null || source.Id == destination.Id)
                return false;

            // Within one list, a move that leaves the order unchanged is refused. For [A, B, C],
            // moving A before B or C after B is a no-op.
            if (source.Parent.Id == destination.Parent.Id)
            {
                // Getting indexes of source and destination
                int srcIndex = -1, destIndex = -1;
                // Both items share this parent, so one loop over its list finds both indexes.
                for (int i = 0; i < source.Parent.Items.Count; i++)
                {
                    if (source.Parent.Items[i].Id == source.Id)
                        srcIndex = i;
                    if (destination.Parent.Items[i].Id == destination.Id)
                        destIndex = i;
                }

                if (srcIndex == destIndex)
                    return false;
                if (srcIndex == destIndex - 1 && move == ContextMenuItemMoves.MoveBefore)
                    return false;
                if (srcIndex == destIndex + 1 && move == ContextMenuItemMoves.MoveAfter)
                    return false;
            }
            // MoveInside is refused when destination already sits at MaxContextMenuDepth.
            if (move == ContextMenuItemMoves.MoveInside &&
                destination.Depth == ConfigurationManager.Current.Application.Application.MaxContextMenuDepth) // Max context menu depth check
            {
                return false;
            }
            // A destination inside source's subtree would make source its own ancestor.
            if (destination.IsDescendantOf(source))
                return false;



            return true;
        }
        /// <summary>
        /// Duplicates a <paramref name="imagePath"/> specified binary at <paramref name="menu"/> menu's iconUrl field. If destination menu already has any icon file defined, it will be removed. 
        /// </summary>
        /// <param name="menu">Destination item</param>
        /// <param name="imagePath">Binary image file path</param>
        /// <returns>Absolute image file path if add operation is succeed, otherwise null</returns>
        public static string AddMenuIcon(ContextMenuItemControlVM menu, string imagePath)
        {
            // Returns the saved file path, or null for a null or non-editable menu, an empty path
            // or a missing file.
            if (menu == null || !menu.IsEditable || string.IsNullOrEmpty(imagePath))
                return null;
            var file = new FileInfo(imagePath);
            if (!file.Exists)
                return null;

            // The icon change is registered for undo before any file work; it is committed once
            // the icon is set and discarded if anything throws.
            var action = new ContextMenuNoUndoAction(ContextMenuActionBase.MenuActions.IconChange);
            UndoRedoContextMenuManager.Current.AddAction(action);

            try
            {
                // The name is built by plain concatenation, so ResourcesDirectory has to end with
                // a separator. With FileMode.CreateNew, an existing file of the same name makes
                // the save throw, and the method returns null.
                var target = string.Format(
                    "{0}menuicon_{1}.png",
                    ConfigurationManager.Current.User.Preferences.ResourcesDirectory,
                     DateTime.Now.Ticks
                    );

                using (var source = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    // Analyzing image format
                    var format = Ixviro.Media.IO.FileAnalyzer.GetFileFormatFromStream(source);
                    if (!format.IsWPFSupported)
                        return null;

                    // Creating bitmap image and check if needed to resizing.
                    source.Seek(0, SeekOrigin.Begin);

                    // The stream was rewound after the format check. With BitmapCacheOption.None
                    // pixels are read from the stream on demand, so resizing and saving stay
                    // inside this using block.
                    var decoder = BitmapDecoder.Create(source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    // Only the first frame is used; an image without frames yields null.
                    var iconFrame = decoder.Frames.FirstOrDefault();
                    if (iconFrame == null)
                        return null;

                    // The longer side becomes 14 and the shorter keeps the ratio, rounded down and
                    // at least 1: 100x50 gives 14x7, 50x100 gives 7x14, 1000x10 gives 14x1, a
                    // square gives 14x14.
                    var size = new Size() { Width = ShellIconSize, Height = ShellIconSize }; // Cooltweak's default icon size: 14 (width) and 14 (height)
                    if (iconFrame.PixelWidth > iconFrame.PixelHeight)
                        size.Height = Math.Max(1, (int)Math.Floor((iconFrame.PixelHeight * ShellIconSize) / iconFrame.PixelWidth));
                    else
                        size.Width = Math.Max(1, (int)Math.Floor((iconFrame.PixelWidth * ShellIconSize) / iconFrame.PixelHeight));


                    var frame = WpfBitmapTools.Resize(iconFrame, (int)size.Width, (int)size.Height, BitmapScalingMode.HighQuality); // resizing icon to a resolution for a tweak icon
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(frame);

                    using (var destination = new FileStream(target, FileMode.CreateNew, FileAccess.Write))
                        encoder.Save(destination);
                }
                


                // The menu points to the new file only after it has been fully written.
                menu.IconUrl = target;
                menu.OnUpdate();

                ApplicationStatistics.Editor.MenuIsIconChanged = true;
                // Commit and Discard apply only while the action is still registered.
                if (action.ActionState == UndoRedoActionBase.ActionStates.Registered)
                    action.Commit();

                return target;
            }
            catch (Exception ex)
            {
                if (action.ActionState == UndoRedoActionBase.ActionStates.Registered)
                    action.Discard();

                ErrorManager.TraceErrorAsync(ex, "GlobalManager_00001", "Erreur lors de l'ajout d'un nouvel icone au menu", ErrorGravities.Medium);

                return null;
            }
        }
        /// <summary>
        /// Checks if user can paste an operator to it's target destination. 
        /// Pasting same operators on to same places or 
        /// pasting operator to a place which its arguments conflicts with previous ones are not allowed.
        /// </summary>
        /// <param name="operators">Reference operator list that contains source operators</param>
        /// <param name="item">Source operator item</param>
        /// <param name="target">Target operator</param>
        /// <param name="isBefore">A value indicates whether item is pasted before target or after</param>
        public static bool IsOperatorPasteAvailable(IList<OperatorBaseVM> operators, OperatorBaseVM item, OperatorBaseVM target, bool isBefore)
        {
            // Builds a trial command from the current operations with item inserted next to
            // target, then validates it.
            if (operators == null || operators.Count == 0 || item == null || target == null)
                return false;

            var command = new CommandInfo();
            // For [A, B] with target B, isBefore true gives [A, item, B] and false gives [A, B,
            // item].
            foreach (var op in operators)
            {
                if (target.RuntimeId == op.RuntimeId)
                {
                    if (isBefore)
                        command.Operations.Add(item.GetOperation());

                    command.Operations.Add(op.GetOperation());

                    if (!isBefore)
                        command.Operations.Add(item.GetOperation());
                }
                else
                {
                    command.Operations.Add(op.GetOperation());
                }
            }

            IList<CommandInfo.ValidationMessage> messages = new List<CommandInfo.ValidationMessage>();
            var state = CommandInfo.GetOperatorsState(command, out messages);

            // Only an Invalid state refuses the paste.
            return state != CommandInfo.ValidationStates.Invalid;
        }
        /// <summary>
        /// Checks if context menu operator item target destination. 
        /// Pasting same operators on to same places or 
        /// pasting operator to a place which its arguments conflicts with previous ones are not allowed.
        /// </summary>
        /// <param name="operators">Reference operator list that contains source operators</param>
        /// <param name="item">Source operator item</param>
        /// <param name="target">Target operator</param>
        /// <param name="move">Move type</param>
        public static OperatorMoveDetails IsOperatorMoveAvailable(IList<OperatorBaseVM> operators, OperatorBaseVM item, OperatorBaseVM target, OperatorMoves move)
        {
            // Details are always returned; IsMoveAllowed and Reason tell whether the move may
            // happen and why not.
            var result = new OperatorMoveDetails()
            {
                Source = item,
                Target = target,
                Move = move
            };

            if (item == null || target == null || operators == null || operators.Count == 0)
            {
                result.IsMoveAllowed = false;
                result.Reason = OperatorMoveDetails.Reasons.InvalidArgs;
                return result;
            }
            // Item and target must each occur exactly once by RuntimeId, so the indexes found
            // below are unambiguous.
            if (operators.Count(o => o.RuntimeId == item.RuntimeId) != 1 || operators.Count(o => o.RuntimeId == target.RuntimeId) != 1)
            {
                result.IsMoveAllowed = false;
                result.Reason = OperatorMoveDetails.Reasons.InvalidArgs;
                return result;
            }

            if (item.RuntimeId == target.RuntimeId)
            {
                result.IsMoveAllowed = false;
                result.Reason = OperatorMoveDetails.Reasons.SameItemMove;
                return result;
            }

            int srcIndex = 0, destIndex = 0;
            for (int i = 0; i < operators.Count; i++)
            {
                if (operators[i].RuntimeId == item.RuntimeId)
                    srcIndex = i;
                if (operators[i].RuntimeId == target.RuntimeId)
                    destIndex = i;
            }

            // Moves that keep the order are reported as SameItemMove. For [A, B, C], moving B
            // after A or before C changes nothing.
            if (srcIndex == destIndex + 1 && move == OperatorMoves.MoveAfter ||
                  srcIndex == destIndex - 1 && move == OperatorMoves.MoveBefore)
            {
                result.IsMoveAllowed = false;
                result.Reason = OperatorMoveDetails.Reasons.SameItemMove;
                return result;
            }

            result.IsMoveAllowed = true;
            result.Reason = OperatorMoveDetails.Reasons.None;
            return result;
        }

        #region SUBCLASSES
        /// <summary>
        /// Describes a move type of a context menu item.
        /// </summary>
        public enum ContextMenuItemMoves
        {
            MoveBefore,
            MoveInside,
            MoveAfter,
        }
        /// <summary>
        /// Describes a move type of an operator.
        /// </summary>
        public enum OperatorMoves
        {
            MoveBefore,
            MoveAfter
        }


        /// <summary>
        /// Describes available move of an operator
        /// </summary>
        public class OperatorMoveDetails
        {
            /// <summary>
            /// Gets or sets source operator
            /// </summary>
            public OperatorBaseVM Source { get; set; }
            /// <summary>
            /// Gets or set destination operator
            /// </summary>
            public OperatorBaseVM Target { get; set; }
            /// <summary>
            /// Gets or sets move type
            /// </summary>
            public OperatorMoves Move { get; set; }
            /// <summary>
            /// Gets a value indicating whether move is allowed or not
            /// </summary>
            public bool IsMoveAllowed { get; set; }
            /// <summary>
            /// Gets a value indicating reason of move refuse
            /// </summary>
            public Reasons Reason { get; set; }

            public string Message
            {
                get
                {
                    // The enum name is part of the resource key, for example
                    // OperatorMoveDetailsReason_SameItemMove, so renaming a Reasons value needs a
                    // matching translation key.
                    return T.GetString("OperatorMoveDetailsReason_" + Reason);
                }
            }

            public enum Reasons
            {
                None,
                InvalidArgs,
                SameItemMove
            }
        }
        #endregion
    }
}
