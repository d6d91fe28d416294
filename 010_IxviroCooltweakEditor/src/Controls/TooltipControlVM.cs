using System.ComponentModel;
using System.Linq;
using System.Text;


namespace Ixviro.Cooltweak.Editor.Controls
{
    using Ixviro.Wpf.ViewModels;
    using global::Ixviro.Cooltweak.Localization;

    /// <summary>
    /// Default presentation model for the TooltipUserControl component
    /// </summary>
    public class TooltipControlVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Possible tooltips that can be used. For a type other than Custom, the title is localized from the key 'TypeName'_Title,
        /// and the description from the key 'TypeName'_Description
        /// </summary>
        public enum TooltipsTypes
        {
            /// <summary>
            /// Custom is the default value. It is the only type that uses the stored title and
            /// description.
            /// </summary>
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

        protected TooltipsTypes tooltipsType = TooltipsTypes.Custom;
        /// <summary>
        /// Gets or Sets the type of tooltip the tooltip is displaying
        /// </summary>
        public TooltipsTypes TooltipsType
        {
            get { return tooltipsType; }
            set
            {
                // Title, Description and IsSeparatorVisible all depend on the type, so each is
                // raised.
                tooltipsType = value;
                OnPropertyChanged("TooltipsType");
                OnPropertyChanged("Title");
                OnPropertyChanged("Description");
                OnPropertyChanged("IsSeparatorVisible");
            }
        }

        protected string title;
        /// <summary>
        /// Gets or sets the title. Unless TooltipsType is Custom, the value is taken from the TooltipsType property
        /// </summary>
        public string Title
        {
            get
            {
                if(TooltipsType == TooltipsTypes.Custom)
                    return title;
                // Non-Custom types build the resource key from the enum member name. For example,
                // OperatorRemove reads "OperatorRemove_Title". Renaming a member changes its key,
                // and the stored title is ignored.
                return Translator.GetString(string.Format("{0}_Title", TooltipsType));
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        protected string description;
        /// <summary>
        /// Gets or sets the description. Unless TooltipsType is Custom, the value is taken from the TooltipsType property
        /// </summary>
        public string Description
        {
            get
            {
                if (TooltipsType == TooltipsTypes.Custom)
                    return description;
                // Same rule with the "_Description" suffix; the stored description is ignored.
                return Translator.GetString(string.Format("{0}_Description", TooltipsType));
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("IsSeparatorVisible");
            }
        }

        /// <summary>
        /// Returns true if Description is not null or empty
        /// </summary>
        public bool IsSeparatorVisible
        {
            get
            {
                // Reads the Description getter, so for non-Custom types the separator follows the
                // translated text.
                return !string.IsNullOrEmpty(Description);
            }
        }

        /// <summary>
        /// The type stays Custom with null title and description, so the separator is hidden.
        /// </summary>
        public TooltipControlVM()
        { 
        }

        /// <summary>
        /// Creates a new Instace of TooltipControlVM with given TooltipsType
        /// </summary>
        /// <param name="type">Tooltip type</param>
        public TooltipControlVM(TooltipsTypes type)
        {
            // Assigned through the setter so that the dependent notifications are raised.
            TooltipsType = type;
        }
    }


}
