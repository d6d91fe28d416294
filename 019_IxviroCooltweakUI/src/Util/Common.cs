namespace Ixviro.Cooltweak.UI.Util
{
    /// <summary>
    /// Resource keys of the notification window's storyboards and animations: its XAML declares
    /// them under these keys and its code finds them again by the same keys.
    /// </summary>
    public static class Common
    {
        public const string STORYBOARD_SHOWPOPUP_UPGOING = "STORYBOARD_SHOWPOPUP_UPGOING";
        public const string STORYBOARD_SHOWPOPUP_DOWNGOING = "STORYBOARD_SHOWPOPUP_DOWNGOING";
        public const string STORYBOARD_POPUP_MOVE = "STORYBOARD_POPUP_MOVE";
        public const string ANIMATION_POPUP_UPGOING = "ANIMATION_POPUP_UPGOING";
        public const string ANIMATION_POPUP_COMING = "ANIMATION_POPUP_COMING";
    }
}
