/*
 * Holds a Facebook user's public profile, profile picture, app privacy settings and permission
 * statuses. It answers the base class's Id, DisplayName and ProfilePicturePath by reading through
 * to the profile and picture objects. The permission list is created once, and only its contents
 * change.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Web.Social;

namespace Ixviro.Cooltweak.UI.Services.Facebook
{
	public class FacebookUserInfo : AuthenticatedUserInfo
	{
		#region fields
		public ApiUserPublicProfile PublicProfile { get; set; }
		public ApiUserProfilePicture ProfilePicture { get; set; }
		public FacebookAppPrivacySettingsInfo ApplicationPrivacySettings { get; set; }
		/// <summary>
		/// Records one permission, whether it has been granted and whether it is mandatory.
		/// </summary>
		public class PermissionStatus
		{
			public FacebookPermissions Permission { get; set; }
			public bool IsGranted { get; set; }
			public bool IsMandatory { get; set; }
		}
		private readonly IList<PermissionStatus> permissions = new List<PermissionStatus>();
		#endregion

		#region properties
		/// <summary>
		/// Each of these overrides returns null while its source object is unset, so callers see
		/// null until the profile or picture is assigned.
		/// </summary>
		public override string Id { get { return PublicProfile == null ? null : PublicProfile.Id; } }
		public override string DisplayName { get { return PublicProfile == null ? null : PublicProfile.Name; } }
		public override string ProfilePicturePath { get { return ProfilePicture == null ? null : ProfilePicture.Url; } }
		public IList<PermissionStatus> Permissions { get { return permissions; } }
		#endregion

		#region methods - construction
		/// <summary>
		/// ProfilePicture is not set here, so ProfilePicturePath stays null until it is assigned
		/// later.
		/// </summary>
		public FacebookUserInfo(ApiUserPublicProfile publicProfile, FacebookAppPrivacySettingsInfo settings)
		{
			PublicProfile = publicProfile;
			ApplicationPrivacySettings = settings;
		}
		#endregion
	}
}
