using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Exceptions;
using Ixviro.Media.IO;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// Class to uniform global actions
    /// </summary>
    public static class GlobalManager
    {
        #region Enumerations
        /// <summary>
        /// Enumeration to specify the way to move a node
        /// </summary>
        public enum ContextMenuItemMoves
        {
            /// <summary>
            /// The item is placed before given element
            /// </summary>
            MoveBefore,
            /// <summary>
            /// The item is placed inside given item
            /// </summary>
            MoveInside,
            /// <summary>
            /// The item is placed after given element
            /// </summary>
            MoveAfter,
        }

        /// <summary>
        /// Specify the move for an operator
        /// </summary>
        public enum OperatorMoves
        {
            /// <summary>
            /// Item is moved before the target
            /// </summary>
            MoveBefore,
            /// <summary>
            /// Item is moved after the target
            /// </summary>
            MoveAfter,
        }

        /// <summary>
        /// Object to give details of and operator move
        /// </summary>
        public class OperatorMoveDetails
        {
            #region Enums

            /// <summary>
            /// Available reasons for a move
            /// </summary>
            public enum Reasons
            {
                /// <summary>
                /// No Error
                /// </summary>
                None,
                /// <summary>
                /// Arguments are not valid
                /// </summary>
                InvalidArgs,
                /// <summary>
                /// Moving the same item
                /// </summary>
                SameItemMove,
            }

            #endregion

            /// <summary>
            /// Gets / Sets the source element
            /// </summary>
            public OperatorBaseVM Source { get; set; }
            /// <summary>
            /// Gets / Sets the target for the move
            /// </summary>
            public OperatorBaseVM Target { get; set; }
            /// <summary>
            /// Gets / Sets the move to do
            /// </summary>
            public OperatorMoves Move { get; set; }
            /// <summary>
            /// Gets if the move is allowed
            /// </summary>
            public bool IsMoveAllowed { get; set; }
            /// <summary>
            /// Gets the reason if the move is not allowed
            /// </summary>
            public Reasons Reason { get; set; }
            /// <summary>
            /// Gets the message for the reason
            /// </summary>
            public string Message { get { return Translator.GetString(string.Format(Module.ib<string>(3175469807u), Reason)); } }
        }
        #endregion

        private static readonly IList<char> ValidMenuLabelChars = Module.ib<string>(3008530489u).ToList();

        /// <summary>
        /// Write user settings changes to file
        /// </summary>
        /// <param name="settings">Settings to save file</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.Xml.XmlException"></exception>
        /// <exception cref="System.Security.Cryptography.CryptographicException"></exception>
        public static void SaveUserSettings(UserSettings settings)
        {
            CheckUserSettingsBeforeSaving(settings);

            ConfigurationManager.SaveUserSettings(settings, ConfigurationManager.Current.UserLocalConfigFilePath, true);
        }

        /// <summary>
        /// Checks the validity of the settings before saving
        /// </summary>
        /// <param name="settings"></param>
        private static void CheckUserSettingsBeforeSaving(UserSettings settings)
        {
        }

        /// <summary>
        /// Add a standalone command to the context menu
        /// </summary>
        /// <param name="destination">parent control to add the item to</param>
        /// <param name="label">Label for the command. Can be a label key, to retrieve it from the Translator</param>
        /// <param name="isLocalized">True if the label is a key for a localized value, false otherwise</param>
        /// <param name="command">command to add to context menu</param>
        /// <returns><see cref="ContextMenuItemControlVM"/> object added. Null if any problem happen</returns>
        public static ContextMenuItemControlVM AddNewContextMenuChild(ContextMenuItemControlVM destination, String label, Boolean isLocalized, CommandInfo command)
        {
            var cmd = command;

            if ( cmd.Id != Guid.Empty )
            {
                // Adds the command only once per Id; an empty Id marks a folder and is never
                // stored.
                if ( ConfigurationManager.Current.User.Commands.Count(c => cmd.Id == c.Id) == 0 )
                {
                    ConfigurationManager.Current.User.Commands.Add(cmd);

                    ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                    {
                        var editor = report.MenuEditor;

                        // Counts the command's operations only when it is newly registered, so
                        // reusing an existing command adds nothing.
                        editor.OperationCreateCount += cmd.Operations.Count;
                    });
                }
            }

            var item = new ContextMenuItemInfo { CommandId = cmd.Id };

            item.SetLabel(label, isLocalized);

            var child = new ContextMenuItemControlVM(destination.MenuContainer, item);

            return AddNewContextMenuChild(destination, child);
        }

        /// <summary>
        /// Add a new child to the context menu
        /// </summary>
        /// <param name="destination">parent control to add the item to</param>
        /// <param name="child">new child to add</param>
        /// <returns><see cref="ContextMenuItemControlVM"/> object added. Null if any problem happen</returns>
        public static ContextMenuItemControlVM AddNewContextMenuChild(ContextMenuItemControlVM destination, ContextMenuItemControlVM child)
        {
            if ( child == null )
            {
                return null;
            }

            if ( destination == null )
            {
                return null;
            }

            if ( !IsContextMenuPasteAvailable(child, destination) )
            {
                return null;
            }

            // A destination that already has children, or has no command, is treated as a folder
            // and takes the child directly.
            if ( destination.Items.Count > 0 )
            {
                destination.Items.Add(child);
                destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
            }
            else if ( destination.CommandId == Guid.Empty )
            {
                destination.Items.Add(child);
                destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
            }
            else if ( destination.Parent != null )
            {
                // The destination is a command with no children, so it is turned into a folder: a
                // new folder takes its place in the parent and holds both the old command and the
                // new child.
                var item = new ContextMenuItemInfo { CommandId = Guid.Empty };

                item.SetLabel(Module.ia<string>(3665872124u), true);

                var newChild = new ContextMenuItemControlVM(destination.MenuContainer, item);
                var newIndex = 0;

                // Finds the destination's position by Id so the new folder is inserted at the same
                // place; if no match is found, newIndex ends at the item count.
                foreach ( var existing in destination.Parent.Items )
                {
                    if ( existing.Id == destination.Id )
                    {
                        break;
                    }

                    newIndex++;
                }

                // Inserting before removing keeps newIndex valid, since the destination still sits
                // at that index until it is removed.
                destination.Parent.Items.Insert(newIndex, newChild);

                destination.Parent.Items.Remove(destination);

                newChild.Items.Add(destination);
                newChild.Items.Add(child);

                destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, newChild);
                destination.MenuContainer.OnItemChange(ContextMenuVM.ItemChangeTypes.ItemCreation, child);
            }

            // Counts run even when the destination is a command with no parent, where no branch
            // above adds the child.
            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var editor = report.MenuEditor;

                if ( child.CommandId == Guid.Empty )
                {
                    editor.FolderCreateCount++;
                }
                else
                {
                    editor.TweakCreateCount++;
                }
            });

            return child;
        }

        /// <summary>
        /// Move a context menu item with a drag and drop
        /// </summary>
        /// <param name="source">Source menu item</param>
        /// <param name="destination">Destination menu item</param>
        /// <param name="move">Move to operate</param>
        /// <returns>True if the move suceeded, false otherwise</returns>
        public static Boolean MoveContextMenuItem(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, ContextMenuItemMoves move)
        {
            if ( !IsContextMenuMoveAvailable(source, destination, move) )
            {
                return false;
            }

            switch ( move )
            {
                case ContextMenuItemMoves.MoveBefore:
                {
                    Int32 destinationIndex = 0;

                    // The source is removed first so the destination index is read after the list
                    // shifts; reading it before would be off by one when the source sat earlier in
                    // the same list.
                    source.Parent.Items.Remove(source);
                    destinationIndex = destination.Parent.Items.IndexOf(destination);
                    destination.Parent.Items.Insert(destinationIndex, source);
                }
                    break;

                case ContextMenuItemMoves.MoveInside:
                    source.Parent.Items.Remove(source);
                    // Reuses the add path, so a command destination is wrapped into a new folder
                    // and the creation counters are bumped as for a new item.
                    AddNewContextMenuChild(destination, source);
                    break;

                case ContextMenuItemMoves.MoveAfter:
                {
                    Int32 destinationIndex = 0;

                    // Same ordering as the move before: the index is taken after removal, then one
                    // is added to land after the destination.
                    source.Parent.Items.Remove(source);
                    destinationIndex = destination.Parent.Items.IndexOf(destination);
                    destination.Parent.Items.Insert(destinationIndex + 1, source);
                }
                    break;

                default:
                    return false;
            }

            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var editor = report.MenuEditor;

                editor.MenuMoveCount++;
            });

            return true;
        }

        /// <summary>
        /// Empty a context menu by removing all child nodes recursively
        /// </summary>
        /// <param name="menu">Menu node to empty</param>
        public static void EmptyContextMenu(ContextMenuItemControlVM menu)
        {
            if ( menu == null )
            {
                return;
            }

            foreach ( var item in menu.Items.ToList() )
            {
                // Works on a snapshot of the list; an item that refuses deletion is left in place.
                DeleteContextMenuItem(item);
            }
        }

        /// <summary>
        /// Copy a menu into another
        /// </summary>
        /// <param name="source">Source menu item</param>
        /// <param name="destination">Destination menu item</param>
        /// <param name="isCut">True if the item must be deleted after copy, false otherwise</param>
        public static void CopyContextMenuItem(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, Boolean isCut)
        {
            if ( source == null || destination == null )
            {
                return;
            }

            if ( !IsContextMenuPasteAvailable(source, destination) )
            {
                return;
            }

            // Folders keep an empty command Id, so the clone stays a folder when the source has no
            // command or its command is not found.
            CommandInfo clonedCommand = null;

            clonedCommand = new CommandInfo();
            clonedCommand.Id = Guid.Empty;

            if ( source.CommandId != Guid.Empty )
            {
                var command = ConfigurationManager.Current.User.Commands.Where(c => c.Id == source.CommandId).FirstOrDefault();

                if ( command != null )
                {
                    // The command is cloned, not shared, so editing the pasted copy does not
                    // change the source.
                    clonedCommand = command.Clone(false);

                    ConfigurationManager.Current.User.Commands.Add(clonedCommand);

                    ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                    {
                        var editor = report.MenuEditor;

                        editor.OperationCreateCount += clonedCommand.Operations.Count;
                    });
                }
            }

            var item = source.ToContextMenuItemInfo();
            var clone = item.FlatClone();

            clone.CommandId = clonedCommand.Id;

            var control = new ContextMenuItemControlVM(destination.MenuContainer, clone);

            // The paste result is not checked; the cut below deletes the source even if the add
            // returned null.
            AddNewContextMenuChild(destination, control);

            if ( isCut )
            {
                DeleteContextMenuItem(source);
                source.OnDelete();
            }

            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var editor = report.MenuEditor;

                editor.MenuPasteCount++;
            });
        }

        /// <summary>
        /// Delete a menu item recursively
        /// </summary>
        /// <param name="menu">Item to delete</param>
        /// <returns>True if the item was deleted, false otherwise</returns>
        public static Boolean DeleteContextMenuItem(ContextMenuItemControlVM menu)
        {
            if ( menu.Parent == null )
            {
                return false;
            }

            if ( !menu.IsDeletable )
            {
                return false;
            }

            var success = true;

            // Deletes each child from a snapshot of the list; a child that refuses deletion stays
            // and marks the delete as failed.
            foreach ( var child in menu.Items.ToList() )
            {
                success &= DeleteContextMenuItem(child);
            }

            // A failed child leaves this item in place, so its command and counters are kept.
            if ( !success )
            {
                return false;
            }

            if ( menu.CommandId != Guid.Empty )
            {
                var command = ConfigurationManager.Current.User.Commands.Where(c => c.Id == menu.CommandId).FirstOrDefault();

                if ( command != null )
                {
                    ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                    {
                        var editor = report.MenuEditor;

                        editor.OperationDeleteCount += command.Operations.Count;
                    });

                    ConfigurationManager.Current.User.Commands.Remove(command);
                }
            }

            // Notifies before detaching so handlers can still reach the parent.
            menu.OnDelete();

            menu.Parent.Items.Remove(menu);
            menu.Unload();

            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var editor = report.MenuEditor;

                editor.MenuDeleteCount++;
            });

            return true;
        }

        /// <summary>
        /// Checks the availability of the creation of a context menu item child on a specified context menu item
        /// </summary>
        /// <param name="destination">item to add the item to</param>
        /// <returns>True if the child creation is allowed, false otherwise</returns>
        public static Boolean IsContextMenuChildCreationAvailable(ContextMenuItemControlVM destination)
        {
            if ( destination == null )
            {
                return false;
            }

            if ( destination.Depth >= ConfigurationManager.Current.Application.Application.MaxContextMenuDepth )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the availability of the copy of a context menu item
        /// </summary>
        /// <param name="source">Item source to validate</param>
        /// <returns>True if the copy is allowed, false otherwise</returns>
        public static Boolean IsContextMenuCopyAvailable(ContextMenuItemControlVM source)
        {
            if ( source == null )
            {
                return false;
            }

            // Depth 0 is the menu root, which cannot be copied; only items without children can be
            // copied.
            if ( source.Depth <= 0 )
            {
                return false;
            }

            return source.Items.Count == 0;
        }

        /// <summary>
        /// Checks the availability of a context menu item paste on a context menu item
        /// </summary>
        /// <param name="source">Item to paste to the menu</param>
        /// <param name="destination">Targeted item</param>
        /// <returns>True of the item can be pasted to the destination</returns>
        public static Boolean IsContextMenuPasteAvailable(ContextMenuItemControlVM source, ContextMenuItemControlVM destination)
        {
            if ( source == null )
            {
                return false;
            }

            if ( destination == null )
            {
                return false;
            }

            if ( source.Id == destination.Id )
            {
                return false;
            }

            if ( destination.IsDescendantOf(source) )
            {
                return false;
            }

            // The paste puts the item one level below the destination, so a destination at the
            // maximum depth is refused.
            if ( destination.Depth >= ConfigurationManager.Current.Application.Application.MaxContextMenuDepth )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the availability of a context menu item move on a context menu item
        /// </summary>
        /// <param name="source">Item to move to the menu</param>
        /// <param name="destination">Targed item</param>
        /// <param name="move">Type of move</param>
        /// <returns>True if the item can be moved to the specified destination</returns>
        public static Boolean IsContextMenuMoveAvailable(ContextMenuItemControlVM source, ContextMenuItemControlVM destination, ContextMenuItemMoves move)
        {
            if ( source == null )
            {
                return false;
            }

            if ( source.Parent == null )
            {
                return false;
            }

            if ( destination == null )
            {
                return false;
            }

            if ( source.Id == destination.Id )
            {
                return false;
            }

            if ( destination.Parent == null )
            {
                return false;
            }

            // Compares indexes only when both items share a parent; the loop reads both lists with
            // one index because they are the same list.
            if ( source.Parent.Id == destination.Parent.Id )
            {
                Int32 sourceIndex = -1;
                Int32 destinationIndex = -1;

                for ( Int32 i = 0; i < source.Parent.Items.Count; i++ )
                {
                    if ( source.Parent.Items[i].Id == source.Id )
                    {
                        sourceIndex = i;
                    }

                    if ( destination.Parent.Items[i].Id == destination.Id )
                    {
                        destinationIndex = i;
                    }
                }

                if ( sourceIndex == destinationIndex )
                {
                    return false;
                }

                // Moving an item before the one it already precedes leaves the order unchanged, so
                // it is refused; likewise for after the one it follows.
                if ( move == ContextMenuItemMoves.MoveBefore && sourceIndex == destinationIndex - 1 )
                {
                    return false;
                }

                if ( move == ContextMenuItemMoves.MoveAfter && sourceIndex == destinationIndex + 1 )
                {
                    return false;
                }
            }

            // A move inside needs one more level under the destination, so a destination already
            // at the maximum depth cannot take it.
            if ( move == ContextMenuItemMoves.MoveInside && destination.Depth == ConfigurationManager.Current.Application.Application.MaxContextMenuDepth )
            {
                return false;
            }

            // Refuses dropping an item into its own subtree, which would detach it from the tree.
            return !destination.IsDescendantOf(source);
        }

        /// <summary>
        /// Add an icon to the context menu item
        /// </summary>
        /// <param name="menu">Context menu item to work on</param>
        /// <param name="imagePath">path of the image. The image will be resized and copied localy before being affected</param>
        /// <returns>The new local path of the image. Null if any error occured</returns>
        public static String AddMenuIcon(ContextMenuItemControlVM menu, String imagePath)
        {
            if ( menu == null )
            {
                return null;
            }

            if ( string.IsNullOrEmpty(imagePath) )
            {
                return null;
            }

            if ( !menu.IsEditable )
            {
                return null;
            }

            if ( !new FileInfo(imagePath).Exists )
            {
                return null;
            }

            var action = new ContextMenuNoUndoAction(ContextMenuActionBase.MenuActions.IconChange);
            String result = null;

            // The action is recorded before any file work so a failure can discard it in the
            // handler below.
            UndoRedoContextMenuManager.Current.AddAction(action);

            try
            {
                // Tick count in the file name keeps each imported icon unique; FileMode.CreateNew
                // below throws rather than overwrite if a name repeats.
                var newPath = string.Format(Module.ia<string>(4185009447u), ConfigurationManager.Current.User.Preferences.ResourcesDirectory, DateTime.Now.Ticks);

                using ( var fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read) )
                {
                    var format = FileAnalyzer.GetFileFormatFromStream(fs);

                    // Early returns inside the try leave the action in its waiting state, since
                    // neither commit nor discard runs.
                    if ( !format.IsWPFSupported )
                    {
                        return null;
                    }

                    // The format check read from the stream, so it is rewound before decoding.
                    fs.Seek(0, SeekOrigin.Begin);

                    var frame = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames.FirstOrDefault();

                    if ( frame == null )
                    {
                        return null;
                    }

                    // Fits the image in a 14 by 14 box keeping its aspect ratio: 100 by 50 pixels
                    // gives 14 by 7; the short side never drops below 1.
                    var size = new Size(14d, 14d);

                    if ( frame.PixelWidth > frame.PixelHeight )
                    {
                        size.Height = Math.Max(1, (int)Math.Floor(frame.PixelHeight * 14d / frame.PixelWidth));
                    }
                    else
                    {
                        size.Width = Math.Max(1, (int)Math.Floor(frame.PixelWidth * 14d / frame.PixelHeight));
                    }

                    var resized = WpfBitmapTools.Resize(frame, (int)size.Width, (int)size.Height, BitmapScalingMode.HighQuality);
                    var encoder = new PngBitmapEncoder();

                    encoder.Frames.Add(resized);

                    using ( var output = new FileStream(newPath, FileMode.CreateNew, FileAccess.Write) )
                    {
                        encoder.Save(output);
                    }
                }

                menu.IconUrl = newPath;

                // Only a registered action is committed, so an action already settled elsewhere is
                // left alone.
                if ( action.ActionState == UndoRedoActionBase.ActionStates.Registered )
                {
                    action.Commit();
                }

                menu.OnUpdate();

                ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                {
                    var editor = report.MenuEditor;

                    editor.MenuIconChangeCount++;
                });

                result = newPath;
            }
            catch ( Exception ex )
            {
                if ( action.ActionState == UndoRedoActionBase.ActionStates.Registered )
                {
                    action.Discard();
                }

                ErrorManager.TraceErrorAsync(ex, Module.ic<string>(1591057575u), Module.ie<string>(1220517640u), Core.Enums.ErrorGravities.Low);

                result = null;
            }

            return result;
        }

        /// <summary>
        /// Add a new menu item based on the specified command
        /// </summary>
        /// <param name="command">command to create the menu from</param>
        /// <param name="label">label of the context menu item</param>
        /// <param name="iconPath">Path of the icon to use</param>
        /// <returns>corresponding context menu item</returns>
        public static ContextMenuItemInfo AddNewMenuFromCommand(CommandInfo command, String label, String iconPath = null)
        {
            if ( command == null )
            {
                throw new InvalidArgumentException(Module.ia<string>(3180363358u), Module.hz<string>(3213911902u));
            }

            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var editor = report.MenuEditor;

                editor.OperationCreateCount += command.Operations.Count;
            });

            // The command is cloned so the saved settings hold their own copy, and the new item
            // points at the clone's Id.
            var cloned = command.Clone(false);
            var newMenuItemInfo = new ContextMenuItemInfo { CommandId = cloned.Id };

            ConfigurationManager.UpdateUserSettingsFile(settings =>
            {
                settings.Commands.Add(cloned);
                // The item is always added to the first context menu; an empty menu list throws
                // here.
                settings.ContextMenus.First().Items.Add(newMenuItemInfo);
            }, true, true, Module.ie<string>(3085530225u));

            // The label and icon are set after the settings update, on the same object instance
            // that was added.
            newMenuItemInfo.SetLabel(label, false);

            if ( !string.IsNullOrEmpty(iconPath) )
            {
                newMenuItemInfo.IconPath = iconPath;
            }

            return newMenuItemInfo;
        }

        /// <summary>
        /// Validates if a context menu item label 
        /// </summary>
        /// <param name="label">value to validate</param>
        /// <param name="normalizedLabel">normalized label to remove any invalid char that could appears from a non english keyboard</param>
        /// <returns>True if the value is valid context menu item label, false otherwise</returns>
        public static Boolean IsValidContextMenuLabel(String label, out String normalizedLabel)
        {
            normalizedLabel = label;

            if ( string.IsNullOrEmpty(label) )
            {
                return false;
            }

            // Each character outside the allowed set is replaced by a question mark, so the label
            // is valid only if nothing was replaced and it fits in 30 characters.
            var builder = new StringBuilder(Module.ia<string>(4176210825u));

            Int32 j = 0;

            while ( j < label.Length )
            {
                char c = label[j];
                builder.Append(ValidMenuLabelChars.Contains(c) ? c : '?');

                j++;
            }

            normalizedLabel = builder.ToString();

            // Labels are cut to 30 characters; a longer label never equals its normalized form and
            // so is always invalid.
            if ( normalizedLabel.Length > 30 )
            {
                normalizedLabel = normalizedLabel.Substring(0, 30);
            }

            return label == normalizedLabel;
        }

        /// <summary>
        /// Check if the paste operation for an operator is a valid choice
        /// </summary>
        /// <param name="operators">Operators list</param>
        /// <param name="item">Operator to paste from</param>
        /// <param name="target">Operator to paste to</param>
        /// <param name="isBefore">True if the paste is before to target, false if it's after target</param>
        /// <returns>True if the operator can be pasted to target. False otherwise</returns>
        public static Boolean IsOperatorPasteAvailable(IList<OperatorBaseVM> operators, OperatorBaseVM item, OperatorBaseVM target, Boolean isBefore)
        {
            if ( operators == null || operators.Count == 0 || item == null || target == null )
            {
                return false;
            }

            // Builds the operation list as it would be after the paste, with the item placed
            // before or after the target, and validates that sequence.
            var command = new CommandInfo();

            foreach ( var o in operators )
            {
                if ( target.RuntimeId == o.RuntimeId )
                {
                    if ( isBefore )
                    {
                        command.Operations.Add(item.GetOperation());
                    }

                    command.Operations.Add(o.GetOperation());

                    if ( !isBefore )
                    {
                        command.Operations.Add(item.GetOperation());
                    }
                }
                else
                {
                    command.Operations.Add(o.GetOperation());
                }
            }

            IList<GlobalValidator.CommandValidationMessage> temp = new List<GlobalValidator.CommandValidationMessage>();

            // Only the Error state blocks the paste; other states, such as warnings, still allow
            // it.
            return GlobalValidator.GetCommandOperatorsState(command, out temp) != GlobalValidator.CommandValidationStates.Error;
        }

        /// <summary>
        /// Returns the operator move details for the specified operators
        /// </summary>
        /// <param name="operators">Operators to work on</param>
        /// <param name="item">Item that is moved</param>
        /// <param name="target">Target where the move is done</param>
        /// <param name="move">Type of move</param>
        /// <returns>Specifies if the move is possible and how</returns>
        public static OperatorMoveDetails IsOperatorMoveAvailable(IList<OperatorBaseVM> operators, OperatorBaseVM item, OperatorBaseVM target, OperatorMoves move)
        {
            OperatorMoveDetails result = null;
            Int32 sourceIndex = 0, destinationIndex = 0, i = 0;

            if ( operators == null || operators.Count == 0 || item == null || target == null )
            {
                result = new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.InvalidArgs,
                };

                return result;
            }

            // Item and target must each appear exactly once, so their indexes found below are
            // unambiguous.
            if ( operators.Count(o => o.RuntimeId == item.RuntimeId) != 1 )
            {
                result = new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.InvalidArgs,
                };

                return result;
            }

            if ( operators.Count(o => o.RuntimeId == target.RuntimeId) != 1 )
            {
                result = new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.InvalidArgs,
                };

                return result;
            }

            if ( item.RuntimeId == target.RuntimeId )
            {
                return new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.SameItemMove,
                };
            }

            for ( i = 0; i < operators.Count; i++ )
            {
                if ( operators[i].RuntimeId == item.RuntimeId )
                {
                    sourceIndex = i;
                }

                if ( operators[i].RuntimeId == target.RuntimeId )
                {
                    destinationIndex = i;
                }
            }

            // As for menu items, moving next to the same neighbour on the same side changes
            // nothing and is reported as a same item move.
            if ( move == OperatorMoves.MoveBefore && sourceIndex == destinationIndex - 1 )
            {
                return new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.SameItemMove,
                };
            }

            if ( move == OperatorMoves.MoveAfter && sourceIndex == destinationIndex + 1 )
            {
                return new OperatorMoveDetails
                {
                    Source = item,
                    Target = target,
                    Move = move,
                    IsMoveAllowed = false,
                    Reason = OperatorMoveDetails.Reasons.SameItemMove,
                };
            }

            result = new OperatorMoveDetails
            {
                Source = item,
                Target = target,
                Move = move,
                IsMoveAllowed = true,
                Reason = OperatorMoveDetails.Reasons.None,
            };

            return result;
        }
    }
}
