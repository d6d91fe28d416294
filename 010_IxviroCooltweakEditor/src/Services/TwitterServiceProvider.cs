using Ixviro.Cooltweak.Editor.Localization;
using Ixviro.Web.Social;
using Ixviro.Messaging.SMTP;
using Ixviro.Cooltweak.Editor.Controls.Login;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Editor.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Services
{
    /// <summary>
    /// Abstract with only a protected constructor, so just derived classes can create an instance.
    /// </summary>
    public abstract class TwitterServiceProvider : WorkflowServiceProviderBase
    {
        #region #  Constructors  #

        protected TwitterServiceProvider() { }

        #endregion #################
    }
}
