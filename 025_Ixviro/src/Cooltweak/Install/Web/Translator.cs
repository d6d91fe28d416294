/*
 * Chooses one of the supported cultures for the installer and looks up localized strings in
 * resources by message name and language.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixviro.Cooltweak.Install.Web.Properties;

namespace Ixviro.Cooltweak.Install.Web
{
	public class Translator
	{
		public static readonly IList<CultureInfo> SupportedCultures = new List<CultureInfo> { new CultureInfo("en-GB"), new CultureInfo("fr-FR") };

		public static CultureInfo SystemInitialCulture { get; set; }
		public static string SystemInitialOSCountry { get; set; }

		protected CultureInfo culture;
		public CultureInfo Culture
		{
			get
			{
				return this.culture;
			}

			set
			{
				// Null falls back to the first supported culture; otherwise an exact name match
				// wins, then a same-language match, then the first culture, so fr-CA maps to fr-FR
				// and de-DE to en-GB.
				value = value ?? SupportedCultures.FirstOrDefault();
				var matchingCulture = SupportedCultures.Where(c => c.ToString() == value.ToString()).FirstOrDefault();
				if(matchingCulture == null)
					matchingCulture = SupportedCultures.Where(c => c.TwoLetterISOLanguageName == value.TwoLetterISOLanguageName).FirstOrDefault();
				if(matchingCulture == null)
					matchingCulture = SupportedCultures.FirstOrDefault();

				this.culture = matchingCulture;
			}
		}

		public Translator(CultureInfo culture)
		{
			this.Culture = culture;
		}

		public string GetMessage(Messages message)
		{
			// The key joins the enum name and the two-letter language, for example WindowTitle_fr;
			// a missing key makes ResourceManager return null.
			return Resources.ResourceManager.GetString(string.Format("{0}_{1}", message, Culture.TwoLetterISOLanguageName));
		}

		public enum Messages
		{
			WindowTitle, WindowHeader,
			ActionApiRequestLabel, ActionApiRequestTitle, ActionApiRequestDescription, ActionApiRequestStatus, 
			ActionPackageDownloadingLabel, ActionPackageDownloadingTitle, ActionPackageDownloadingDescription, ActionUserPackageChoiceLabel,
			ActionApiConnecting, ActionDownloading,
			ErrorApiUnreachable, ErrorDownloadProblem, ErrorCorruptedPackage, ErrorUnsupportedWebInstaller, ErrorUnsupportedSystem, ErrorNoAvailablePackage, ErrorUserAbortInstall,
			ConfirmCloseTitle, ConfirmCloseMessage
		}
	}
}
