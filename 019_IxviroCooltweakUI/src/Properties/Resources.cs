// The names and messages that this library's windows and services read from its resource tables
// (translation keys, resource keys, action and error codes, messages), written from their callers.
// A translation key is its own name: the translator looks it up in the language packs.
namespace Ixviro.Cooltweak.UI
{
    /// <summary>
    /// Names and messages for the publishing services and dialogs. Some values are translation keys
    /// equal to their own names. Others are plain English text used as they stand.
    /// </summary>
    public static class Resources
    {
        public const string ERROR = "ERROR";
        public const string RETRY = "RETRY";
        public const string LOADING_USER_ALBUMS = "LOADING_USER_ALBUMS";
        public const string CHOOSE_ALBUM_NO_ALBUM_ERROR = "CHOOSE_ALBUM_NO_ALBUM_ERROR";
        public const string THIS_NAME_ALREADY_EXISTS = "THIS_NAME_ALREADY_EXISTS";
        public const string TitleErrorNotification = "TitleErrorNotification";
        /// <summary>
        /// A space, a hyphen, then a space, meant to go between two parts of a title.
        /// </summary>
        public const string TitleProductSeperator = " - ";
        public const string UnexpectedError = "UnexpectedError";
        /// <summary>
        /// Holds the argument name "files", which is paired with FilesArgumentErrorFormat.
        /// </summary>
        public const string FilesArgumentName = "files";
        public const string FilesArgumentErrorFormat = "No file to publish was given.";
        public const string BaseAppSecurityExceptionErrorMessage = "The service needs a signed-in account.";
        public const string FlickrPublishingProviderServiceId = "Flickr";
        public const string FlickrPublishingProviderTitle = "FlickrPublishingProvider_Title";
        public const string FlickrPublishingProviderProcessingTitle = "FlickrPublishingProvider_ProcessTitle";
        public const string FlickrAlbumNamingMessage = "FlickrAlbumNamingMessage";
        public const string UserFlickrStatBasicMessage = "UserFlickrStatBasicMessage";
        /// <summary>
        /// Ends with a space so that a file name can follow it directly.
        /// </summary>
        public const string FlickrThumbCreationFailureMessage = "The preview could not be made for the file ";
        public const string AlbumCreationFailureErrorMessage = "The album could not be created.";
        public const string AlbumCreationFailureErrorMessageOnDialog = "AlbumCreationFailureErrorMessageOnDialog";
        /// <summary>{0}: photo id, {1}: album id, {2}: the error.</summary>
        public const string FlickrUploadAlbumAdditionFailed = "The photo {0} could not be added to the album {1}: {2}";
    }

    /// <summary>
    /// Translation keys for the editor, the quick start tour and the network check box. Each value
    /// equals its name except where a comment says otherwise.
    /// </summary>
    public static class Strings
    {
        public const string CoreEditorCancelReloadQuestionMessage = "CoreEditorCancelReloadQuestionMessage";
        public const string CoreEditorCancelReloadQuestionTitle = "CoreEditorCancelReloadQuestionTitle";
        public const string MenuEditorNewCommandLabel = "MenuEditorNewCommandLabel";
        public const string MenuEditorQuickStartTourDimensionLabel = "MenuEditorQuickStartTourDimensionLabel";
        public const string MenuEditorQuickStartTourMenuTitle = "MenuEditorQuickStartTourMenuTitle";
        /// <summary>The folder, inside the source directory, that the quick start tour's sample command writes to.</summary>
        public const string MenuEditorQuickStartTourOutputDirectory = "QuickStartTour";
        public const string ui_networkCheckerBox_editorNetworkTestLabel = "ui_networkCheckerBox_editorNetworkTestLabel";
        /// <summary>
        /// The "_testing" variants are the labels for while a check is in progress; the other two
        /// are for the idle state.
        /// </summary>
        public const string ui_networkCheckerBox_editorNetworkTestLabel_testing = "ui_networkCheckerBox_editorNetworkTestLabel_testing";
        public const string ui_networkCheckerBox_engineNetworkTestLabel = "ui_networkCheckerBox_engineNetworkTestLabel";
        public const string ui_networkCheckerBox_engineNetworkTestLabel_testing = "ui_networkCheckerBox_engineNetworkTestLabel_testing";
        /// <summary>{0}: the NetworkAccessStates value.</summary>
        public const string ui_networkCheckerBox_networkStates = "ui_networkCheckerBox_networkStates_{0}";
        public const string ui_networkCheckerBox_warning_editorUnableToConnect = "ui_networkCheckerBox_warning_editorUnableToConnect";
        public const string ui_networkCheckerBox_warning_hostsFileNotFull = "ui_networkCheckerBox_warning_hostsFileNotFull";
        public const string ui_networkCheckerBox_warning_networkBlocked = "ui_networkCheckerBox_warning_networkBlocked";
    }

    /// <summary>
    /// Translation keys for the saved-account dialogs and the preferences folder dialog.
    /// </summary>
    public static class Words
    {
        public const string Dialog_Message_Delete_All_Saved_Accounts = "Dialog_Message_Delete_All_Saved_Accounts";
        public const string Dialog_Message_Delete_Saved_Account = "Dialog_Message_Delete_Saved_Account";
        public const string Dialog_Title_Delete_All_Saved_Accounts = "Dialog_Title_Delete_All_Saved_Accounts";
        public const string Dialog_Title_Delete_Saved_Account = "Dialog_Title_Delete_Saved_Account";
        public const string Message_Error_Invalid_Folder_Access = "Message_Error_Invalid_Folder_Access";
        public const string Window_Preferences_Dir_Dialog_Message = "Window_Preferences_Dir_Dialog_Message";
    }

    public static class TranslationSection
    {
        public static class GeneralLabels
        {
            /// <summary>
            /// The name of a translation section, as opposed to a single key.
            /// </summary>
            public const string Strings = "Strings";
        }
    }

    /// <summary> The actions a metadata field offers in its menu. </summary>
    public static class ContextActions
    {
        /// <summary>
        /// Each value equals its name and serves as both the action's identifier and its
        /// translation key.
        /// </summary>
        public const string RetrieveValueFromItem = "RetrieveValueFromItem";
        public const string ApplyValueToAll = "ApplyValueToAll";
        public const string ReplaceValuesWith = "ReplaceValuesWith";
        public const string DuplicateValue = "DuplicateValue";
        public const string UnifyValues = "UnifyValues";
        public const string ClearAll = "ClearAll";
    }

    public static class MetadataTranslationKeys
    {
        /// <summary>
        /// Keys for the states a metadata value can be shown in: several values, none, invalid,
        /// additional or unknown place.
        /// </summary>
        public const string ManyValues = "ManyValues";
        public const string NoValues = "NoValues";
        public const string InvalidValue = "InvalidValue";
        public const string AdditonalValue = "AdditonalValue";
        public const string UnknownLocation = "UnknownLocation";
    }

    public static class ErrorMessages
    {
        /// <summary>
        /// Plain English text rather than translation keys, used for the home page's news-list
        /// failure.
        /// </summary>
        public const string HomePageControl_ErrorWhileGettingNewsListTitle = "The news could not be read";
        public const string HomePageControl_ErrorWhileGettingNewsListDescription = "The home page could not get the news list.";
    }

    public static class DialogResultCodes
    {
        /// <summary>
        /// A result code reported when a document fails to load.
        /// </summary>
        public const string DocumentLoadingError = "DocumentLoadingError";
    }

    /// <summary> The stock pictures shown for files that can't be drawn. </summary>
    public static class Icons
    {
        /// <summary>
        /// Both values are WPF pack URIs that point at image files in this UI assembly's
        /// Resources/Images folder.
        /// </summary>
        public const string Generic = "pack://application:,,,/Ixviro.Cooltweak.UI;component/Resources/Images/Generic.png";
        public const string DemageImage = "pack://application:,,,/Ixviro.Cooltweak.UI;component/Resources/Images/DamagedImage.png";
    }

    public static class Const
    {
        public const string COPYRIGHT = "\u00A9 2011";
        public const char MINUS = '-';
        /// <summary>
        /// The spade suit character with a space on each side.
        /// </summary>
        public const string SPADE = " \u2660 ";
        /// <summary>Sorts before any language name, so the current language comes first.</summary>
        public const string SpaceDash = " -";
    }

    public static class Constants
    {
        /// <summary>{0}: the privacy value.</summary>
        public const string IconResourceFormat = "pack://application:,,,/Ixviro.Cooltweak.UI;component/Resources/Images/Privacy{0}.png";
    }

    public static class FormultarTitleResources
    {
        /// <summary>
        /// A translation key for a share form's title.
        /// </summary>
        public const string SHARE_PICTURE_ON_X = "SHARE_PICTURE_ON_X";
    }

    /// <summary> Action names: error codes and the names of the transfers whose progress is reported. </summary>
    public static class FormultarActions
    {
        /// <summary>
        /// The first two values are error codes; SendTweet and UploadMedia name the transfers whose
        /// progress is reported.
        /// </summary>
        public const string TwitterGetDocumentsError = "TwitterGetDocumentsError";
        public const string GeneratePreviewError = "GeneratePreviewError";
        public const string SendTweet = "SendTweet";
        public const string UploadMedia = "UploadMedia";
    }

    public static class FormultarCommonErrors
    {
        /// <summary>
        /// Plain English text. CannotGeneratePreview ends with a space so that a file name can be
        /// appended.
        /// </summary>
        public const string CannotAccessWebservices = "The web service could not be reached.";
        public const string CannotGeneratePreview = "The preview could not be made for the file ";
    }

    public static class TwitterActions
    {
        /// <summary>
        /// Action names for batch publishing and its error codes.
        /// </summary>
        public const string PublishingPicturesOnTwitter = "PublishingPicturesOnTwitter";
        public const string TwitterBatchShareError = "TwitterBatchShareError";
        public const string TwitterPublishStatusError = "TwitterPublishStatusError";
    }
}

namespace Ixviro.Cooltweak.UI.Services.Web500px
{
    /// <summary>
    /// Strings for the 500px service: some are translation keys, others are plain English text.
    /// </summary>
    public static class Language
    {
        public static class TranslatableStrings
        {
            public const string SOCIAL = "SOCIAL";
            public const string FILE_FETCH_FILE_ERROR = "The photos could not be listed.";
            public const string SERIOUS_ERROR = "SERIOUS_ERROR";
            /// <summary>
            /// Ends with a space so that the file name can be appended, like the other
            /// preview-failure messages.
            /// </summary>
            public const string Web500px_ERROR_GENERATE_PREVIEW = "The preview could not be made for the file ";
            public const string WIN_ERROR = "WIN_ERROR";
            public const string FILE_UPLOAD_ERROR_GENERIC = "The file could not be uploaded.";
        }
    }
}

namespace Ixviro.Cooltweak.Resources
{
    /// <summary>
    /// Plain English format strings. Each takes the network access state as argument {0}.
    /// </summary>
    public static class CooltweakStrings
    {
        /// <summary>{0}: the NetworkAccessStates value.</summary>
        public const string ErrorNetworkAccessState = "Network access: {0}";
        /// <summary>{0}: the NetworkAccessStates value.</summary>
        public const string ErrorNetworkAccessStateDetail = "The network check ended with {0}. The news and the online pages are not available.";
    }
}
