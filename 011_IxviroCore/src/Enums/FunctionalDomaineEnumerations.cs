/*
 * Defines two int-backed code lists. FunctionalDomains names the feature area an operation belongs
 * to, and TaskDescriptions names the kind of technical step performed within it. Every member has
 * an explicit value, and both lists start at None = 0, so an unset field of either type reads as
 * None. Any number kept outside the process keeps its meaning only while existing values are not
 * reassigned.
 */
namespace Ixviro.Core.Enums
{
    /// <summary>
    /// FunctionalDomains enumeration will contain all possible info users can use
    /// </summary>
    public enum FunctionalDomains
    {
        None = 0,
        UserLogin = 1,
        UserLogout = 2,
        UserCreation = 3,
        UserAccountActivation = 4,
        UserAccountDeletion = 5,
        ResourceCounterManagement = 6,
        ResourceCounterStats = 7,
        UserInteractionListManagement = 8,
        BDCreation = 9,
        BDUpdate = 10,
        BDDeletion = 11,
        StoryCreation = 12,
        StoryUpdate = 13,
        StoryDeletion = 14,
        FloodRequestDeletion = 15,
        CronTaskExecution = 16,
        MailTemplateInitialization = 17,
        ResourceTranslation = 18,
        MailManagerInitialization = 19,
        MailSending = 20,
        QueryStringValidation = 21,
        NewsletterSubscriptionManagement = 22,
        FeedBackSubmission = 23,
        FloodDetectorInitialization = 24,
        UserPreferences = 25,
        EventBroadcasting = 26,
        EditorItemManagement = 27,
        CacheFileManagement = 28,
        EditorHistoryManagement = 29,
        UserPaletteManagement = 30,
        ElementBoost = 31,
        CaptchaGeneration = 32,
        CaptchaValidation = 33,
        SendStoryToFriend = 34,
        MediaGroupsManagement = 35,
        MediaUpload = 36,
        MediaManagement = 37,
        ClientEditorUse = 38,
        ConfigurationUse = 39,
        UrlRewriting = 40,
        WebContentManagement = 41,
        /// <summary>
        /// Values jump from 41 to 50, so 42 through 49 are unnamed, and casting one of those
        /// numbers yields no defined member.
        /// </summary>
        API = 50,
        Media = 51,
        Download = 52,
        Localization = 53,
        Licence = 54,
        Purchase = 55,
        UserFeedback = 56,
        Social = 57,
        Cashflow = 58,
        Builder = 59
    }

    /// <summary>
    /// TaskDescriptions enumeration will contain all tasks descriptions has can
    /// be used in the log system
    /// </summary>
    public enum TaskDescriptions
    {
        None = 0,
        ApplicationInitialization = 1,
        DataBaseConnection = 2,
        DataBaseQuery = 3,
        ObjectHydratation = 4,
        SQLQueryBuilding = 5,
        ColumnSetSelection = 6,
        /// <summary>
        /// This shares its name with FunctionalDomains.UserLogin but has value 7 rather than 1, so
        /// converting between the two enums must go by name, not by number. MailSending differs the
        /// same way (12 here versus 20).
        /// </summary>
        UserLogin = 7,
        Cryptography = 8,
        CredentialsCheck = 9,
        ParametersCheck = 10,
        OperationFromIndexer = 11,
        MailSending = 12,
        XmlLoading = 13,
        XmlOperation = 14,
        StoryBoardRendering = 15,
        UserSessionManagement = 16,
        UserCaptchaManagement = 17,
        IOTask = 18,
        ConfigurationLoading = 19,
        ConfigurationReading = 20,
        LinkResolution = 21
    }
}
