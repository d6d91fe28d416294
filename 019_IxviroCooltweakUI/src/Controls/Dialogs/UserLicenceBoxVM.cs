/*
 * Exposes licence flags for a dialog: availability is a null check on the stored licence, and
 * validity also needs the application manager to report the Valid status.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
	public class UserLicenceBoxVM : BaseLocalizedVM
	{
		protected AppLicenceXmlObject licence;

		[LocalizableProperty]
		public string Title { get { return "Free Premium Licence"; } }

		public bool IsLicenceAvailable { get { return licence != null; } }

		public bool IsLicenceValid
		{
			get
			{
				// The null check short-circuits, so GetLicenceStatus is only ever called with a
				// non-null licence.
				return licence != null
					   && global::Ixviro.Cooltweak.Configuration.Tools.ApplicationManager.GetLicenceStatus(licence) == LicenceValidationStatus.Valid;
			}
		}

		public void Initialize(AppLicenceXmlObject licence)
		{
		}
	}
}
