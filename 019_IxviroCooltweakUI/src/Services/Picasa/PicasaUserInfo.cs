/*
 * Wraps a Picasa user record from the web library as the application's AuthenticatedUserInfo,
 * passing each value through.
 */
namespace Ixviro.Cooltweak.UI.Services.Picasa
{
	public class PicasaUserInfo : AuthenticatedUserInfo
	{
		private Ixviro.Web.Social.Google.Picasa.PicasaUserInfo user;

		public override string Id
		{
			// A null record is accepted by the constructor; every property then returns null
			// instead of throwing.
			get { return user == null ? null : this.user.Id; }
		}

		public override string DisplayName
		{
			get { return user == null ? null : this.user.FullName; }
		}

		public override string ProfilePicturePath
		{
			get { return user == null ? null : this.user.ProfileImage; }
		}

		public string UserName
		{
			get { return user == null ? null : this.user.UserName; }
		}

		public PicasaUserInfo(Ixviro.Web.Social.Google.Picasa.PicasaUserInfo user)
		{
			this.user = user;
		}
	}
}
