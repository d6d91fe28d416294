using System;
using System.Globalization;
using Ixviro.Cooltweak.Install.Web;
using Xunit;

namespace Install.Web.Tests
{
	public class TranslatorTests
	{
		[Theory]
		[InlineData("fr-FR", "fr-FR")]
		[InlineData("fr-CA", "fr-FR")]
		[InlineData("de-DE", "en-GB")]
		[InlineData(null, "en-GB")]
		public void CultureFallsBackToTheSameLanguageThenToTheFirstSupported(string asked, string expected)
		{
			// A null culture takes the same fallback as an unsupported one.
			var translator = new Translator(asked == null ? null : new CultureInfo(asked));

			Assert.Equal(expected, translator.Culture.Name);
		}

		[Fact]
		public void EveryMessageIsGivenInEverySupportedLanguage()
		{
			foreach (CultureInfo culture in Translator.SupportedCultures)
			{
				var translator = new Translator(culture);
				foreach (Translator.Messages message in Enum.GetValues(typeof(Translator.Messages)))
					Assert.False(string.IsNullOrEmpty(translator.GetMessage(message)), message + " " + culture);
			}
			// Checks that the languages differ, so a table copied from English would not pass.
			Assert.NotEqual(new Translator(new CultureInfo("en-GB")).GetMessage(Translator.Messages.WindowTitle),
				new Translator(new CultureInfo("fr-FR")).GetMessage(Translator.Messages.WindowTitle));
		}
	}
}
