/*
 * Carries a user's identity, with settable name fields and an id fixed at construction.
 */
using Ixviro.Web.Social.Picasa;

namespace Ixviro.Cooltweak.Editor.Services
{
    public class PicasaUserInfo: AuthenticatedUserInfo
    {
        private string id;
        /// <summary>
        /// Read-only; only the constructor assigns the backing field.
        /// </summary>
        public override string Id { get { return this.id; } }
        public string UserName { get; set; }
        public string FullName { get; set; }

        public PicasaUserInfo(string id)
        {
            this.id = id;
        }
    }
}
