/*
 * Wraps a Facebook user record and the app's privacy settings as an authenticated user whose
 * identifier comes from that record.
 */
namespace Ixviro.Cooltweak.Editor.Services
{
    using System;

    using Web.Social;

    public class FacebookUserInfo : AuthenticatedUserInfo
    {
        public override String Id
        {
            // Returns null when no record is set, since Data can be cleared through its public
            // setter.
            get { return Data == null ? null : Data.Id; }
        }

        public FacebookUserInfo (Web.Social.FacebookUserInfo data, FacebookAppPrivacySettingsInfo settings)
        {
            Data = data;
            ApplicationPrivacySettings = settings;
        }

        public Web.Social.FacebookUserInfo Data { get; set; }
        public FacebookAppPrivacySettingsInfo ApplicationPrivacySettings { get; set; }
    }
}
