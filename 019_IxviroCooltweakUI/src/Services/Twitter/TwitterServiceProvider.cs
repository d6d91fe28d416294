/*
 * An abstract WorkflowServiceProviderBase that adds only a protected constructor, so only derived
 * classes create it.
 */
using Ixviro.Web.Social;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Services.Twitter
{
    public abstract class TwitterServiceProvider : WorkflowServiceProviderBase
    {
        #region #  Constructors  #

        protected TwitterServiceProvider() { }

        #endregion #################
    }
}
