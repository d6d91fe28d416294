/*
 * Supplies the title and description text for a tooltip. For every type except Custom, both texts
 * are looked up through Translator with keys made from the enum name and a suffix. For Custom,
 * they come from the stored fields. Changing TooltipsType raises notifications for every dependent
 * property, so bound views re-read the text and the separator state.
 */
using System.Text;
using System.ComponentModel;

using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls
{
    public class TooltipControlVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Enums

        public enum TooltipsTypes
        {
            Custom,
            ContextMenuMove,
            ContextMenuActionWheel,
            ContextMenuChangeIcon,
            ContextMenuChangeLabel,
            OperatorMove,
            OperatorActionWheel,
            OperatorExpandOrCollapse,
            OperatorRemove,
            CommandActionWheel,
            MenuCommandWarning,
            MenuCommandError,
            OperatorLiveWarning,
            FBPublishDocumentActionWheel,
            WatermarkTextColorPicker,
            WatermarkTextFontPicker,
            WatermarkStrokeColorPicker,
            WatermarkBackgroundColorPicker,
            SavedAccountActionWheel,
            HelpTooltip,
            CommonValidateTooltip,
            CommonCancelTooltip
        }

        #endregion

        #region Fields

        /// <summary>
        /// title and description are read only when the type is Custom, and values stored earlier
        /// remain after the type changes.
        /// </summary>
        protected TooltipsTypes tooltipsType;
        protected string title;
        protected string description;

        #endregion

        #region Properties

        public TooltipsTypes TooltipsType
        {
            get { return tooltipsType; }
            set
            {
                tooltipsType = value;
                // Title, Description and IsSeparatorVisible are all computed from the type, so
                // each one is announced as changed here.
                OnPropertyChanged("TooltipsType");
                OnPropertyChanged("Title");
                OnPropertyChanged("Description");
                OnPropertyChanged("IsSeparatorVisible");
            }
        }

        public string Title
        {
            get 
            {
                if (TooltipsType != TooltipsTypes.Custom)
                {
                    // The key is built from the enum name, so renaming a member needs the matching
                    // resource keys renamed, e.g. ContextMenuMove reads "ContextMenuMove_Title".
                    return Translator.GetString(string.Format("{0}_Title", TooltipsType));
                }

                // For Custom, the stored value is returned as it was set, which is null until
                // something assigns it.
                return title;
            }
            set
            {
                // When the type is not Custom, the value is stored but the getter still returns
                // the translated text.
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get
            {
                if (TooltipsType != TooltipsTypes.Custom)
                {
                    // For example, OperatorRemove reads the key "OperatorRemove_Description".
                    return Translator.GetString(string.Format("{0}_Description", TooltipsType));
                }

                return description;
            }
            set 
            {
                description = value; 
                OnPropertyChanged("Description");
                // The separator depends on the description, so its visibility is announced as
                // changed as well.
                OnPropertyChanged("IsSeparatorVisible");
            }
        }

        public bool IsSeparatorVisible
        {
            // The separator is shown only for a non-null, non-empty description, so a Custom
            // tooltip without a description hides it.
            get { return !string.IsNullOrEmpty(Description); }
        }

        #endregion
        
        #region Constructor
        
        /// <summary>
        /// The field defaults to Custom, the first enum member with value 0, so text comes from the
        /// fields until a type is set.
        /// </summary>
        public TooltipControlVM()
        {
        }

        public TooltipControlVM(TooltipsTypes type)
        {
            // Assigning through the property raises the change notifications.
            this.TooltipsType = type;
        }

        #endregion

        #region Private Methods



        #endregion

        #region Public Methods
        #endregion

        #region Events

        /// <summary>
        /// The explicit interface event forwards add and remove to the base PropertyChanged event,
        /// so handlers attached through either one end up on the same event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }
}
