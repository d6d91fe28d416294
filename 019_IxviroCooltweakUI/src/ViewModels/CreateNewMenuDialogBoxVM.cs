/*
 * View model for a dialog that turns a command into a new context menu item. The constructor sets
 * a default name, adds Create and Cancel buttons, scans the user's resources directory for PNG
 * icons and wraps each command operation for display. Changes to the name or the state both run
 * Validate. Validate enables or disables Create, or, once the state is Error or Success, replaces
 * all buttons with a single Close. Create calls GlobalManager, counts the creation in statistics
 * and raises MenuCreated, keeping the dialog open to show the result; any other button closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public class CreateNewMenuDialogBoxVM : HostableDialogBoxVM
    {
        #region Types

        public enum States
        {
            None,
            Error,
            Success
        }

        #endregion



        #region Fields

        /// <summary>
        /// Starts as None; only Error and Success change what Validate does.
        /// </summary>
        protected States state;
        private string newMenuName;

        /// <summary>
        /// Stays true until the first Validate run sets it from the name check.
        /// </summary>
        private bool isNewMenuNameValid = true;

        private IconData selectedMenuIcon;


        private readonly IList<IconData> menuIcons = new List<IconData>();
        private readonly IList<OperatorData> commandOperators = new List<OperatorData>();

        private string errorMessage;
        #endregion



        #region Constructors

        public CreateNewMenuDialogBoxVM(IDialogHost host, CommandInfo command)
            : base(host)
        {
            Command = command;

            // Assigning through the property runs Validate before this constructor adds its
            // buttons, so at this point the enable step has no Yes button to act on.
            NewMenuName = CoreTranslator.GetString("MenuItem");
            Title = Translator.GetString("CookTool - Create New Menu Item");
            Width = 510;

            Buttons.Add(new DialogButtonVM { Action = "Yes", Label = Translator.GetString("Create") });
            Buttons.Add(new DialogButtonVM { Action = "Cancel", Label = Translator.GetString("Cancel") });


            // An exception while reading preferences or listing files ends the scan; the dialog
            // still opens with whatever icons were gathered before it.
            try
            {
                var resDir = ConfigurationManager.Current.User.Preferences.ResourcesDirectory;

                // Every PNG under the directory, at any depth, becomes one icon choice.
                foreach (var filePath in Directory.GetFiles(resDir, "*.png", SearchOption.AllDirectories))
                {
                    var label = Path.GetFileNameWithoutExtension(filePath);
                    // Keeps only the text after the last underscore, e.g. "menu_icon_star" becomes
                    // "star".
                    if (label.Contains("_"))
                        label = label.Split('_').Last();

                    // RelativePath swaps the directory prefix for the %ThemeDir% token, e.g.
                    // <resDir>\sub\star.png becomes %ThemeDir%\sub\star.png; Create stores this
                    // value, not Path.
                    MenuIcons.Add(new IconData { Path = filePath, Label = label, RelativePath = filePath.Replace(resDir, "%ThemeDir%") });
                }

                // Null when no PNG was found; Create then passes a null icon path.
                SelectedMenuIcon = MenuIcons.FirstOrDefault();
            }
            catch { }


            // Command operators
            foreach (var operation in command.Operations)
                CommandOperators.Add(new OperatorData(operation));
        }

        #endregion



        #region Event handlers

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemInfo>> MenuCreated;
        protected void OnMenuCreated(ContextMenuItemInfo newMenu)
        {
            // The null check lets the menu be created when nothing is subscribed.
            if (MenuCreated != null)
                MenuCreated(this, new Core.Utils.EventArgs<ContextMenuItemInfo>(newMenu));
        }

        #endregion



        #region Properties

        public CommandInfo Command { get; protected set; }
        public States State
        {
            get { return state; }
            protected set
            {
                // Stored before Validate runs so that Validate sees the new state.
                state = value;
                Validate();

                OnPropertyChanged("State");
            }
        }


        public string NewMenuName
        {
            get { return newMenuName; }
            set
            {
                newMenuName = value;
                Validate();

                OnPropertyChanged("NewMenuName");
            }
        }

        public bool IsNewMenuNameValid
        {
            get { return isNewMenuNameValid; }
            protected set
            {
                isNewMenuNameValid = value;
                OnPropertyChanged("IsNewMenuNameValid");
            }
        }


        public IList<IconData> MenuIcons
        {
            get { return menuIcons; }
        }

        public IconData SelectedMenuIcon
        {
            get { return selectedMenuIcon; }
            set
            {
                selectedMenuIcon = value;
                OnPropertyChanged("SelectedMenuIcon");
            }
        }



        public IList<OperatorData> CommandOperators
        {
            get { return commandOperators; }
        }


        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }
        #endregion



        #region Methods

        public override void OnButtonClick(DialogButtonVM button)
        {
            base.OnButtonClick(button);

            // Both outcomes return below without closing, so the user sees the result; every other
            // action, including the Close button that Validate swaps in, falls through to the
            // close code.
            if (button.Action == "Yes") // Create new menu
            {
                try
                {
                    var newMenu = GlobalManager.AddNewMenuFromCommand(
                        Command,
                        NewMenuName,
                        SelectedMenuIcon != null ? SelectedMenuIcon.RelativePath : null);

                    // Going through the State setter makes Validate replace Create and Cancel with
                    // a single Close button.
                    State = States.Success;

                    ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                    {
                    	var data = report.LiveEditor;
                        data.NewMenuCreationCount += 1;
                    });

                    OnMenuCreated(newMenu);
                }
                catch (Exception ex)
                {
                    // As on success, this swaps the buttons for Close, and ErrorMessage carries
                    // the text shown to the user.
                    State = States.Error;
                    ErrorManager.TraceErrorAsync(ex, "Could not create menu item", "Live Editor - Create New Menu Item", ErrorGravities.Error);

                    ErrorMessage = Translator.GetString("An error occured and new menu could not be created");
                }
                return;
            }

            OnClosed();

            DialogHost.CloseDialog();
        }

        private void Validate()
        {
            // Once a result exists the name is no longer checked and only Close is offered, which
            // OnButtonClick handles by closing.
            if (State == States.Error || State == States.Success)
            {
                Buttons.Clear();
                Buttons.Add(new DialogButtonVM { Action = "Close", IsEnabled = true, Label = Translator.GetString("Close") });
                return;
            }

            bool isValid = true;


            string error;
            // Runs again on every name change, so the flag always follows the current text.
            IsNewMenuNameValid = GlobalManager.IsValidContextMenuLabel(NewMenuName, out error);

            if (!IsNewMenuNameValid)
                isValid = false;
            else
                error = null;


            // The "Yes" (Create) button is enabled or disabled by the name check; "Cancel" is
            // not affected.
            var button = Buttons.Where(b => b.Action == "Yes").FirstOrDefault();
            if (button != null)
                button.IsEnabled = isValid;
        }

        #endregion
    }
}
