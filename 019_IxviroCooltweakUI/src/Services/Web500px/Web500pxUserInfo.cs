/*
 * Adapts a 500px user record to AuthenticatedUserInfo, passing its id and picture URL through and
 * returning null from every property while User is null.
 */
namespace Ixviro.Cooltweak.UI.Services.Web500px
{
    public class Web500pxUserInfo : AuthenticatedUserInfo
    {

        public override string Id
        {
            get { return User == null ? null : User.Id; }
        }

        public override string DisplayName
        {
            get
            {
                if (User == null)
                    return null;
                // string.Format turns null parts into empty text, so name is at least one space;
                // Username is used only when both parts are null, empty or whitespace, e.g. null
                // and null give " ".
                var name = string.Format("{0} {1}", User.Firstname, User.Lastname);
                return string.IsNullOrWhiteSpace(name) ? User.Username : name;
            }
        }

        public override string ProfilePicturePath
        {
            get { return User == null ? null : User.userpic_url; }
        }
        public Ixviro.Web.Social.Web500px.Web500pxUserData User { get; set; }

        public Web500pxUserInfo(Ixviro.Web.Social.Web500px.Web500pxUserData user)
        {
            this.User = user;
        }
    }
}
