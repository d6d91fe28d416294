using System;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration.Tools;
using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The account window's instance signature in this unsigned build. A part of
    /// SettingsTests, so it shares its temporary user folders.
    /// </summary>
    public partial class SettingsTests
    {
        // The signature's token is not the one licences are checked against: a licence naming it is refused.
        [Fact]
        public void ALicenceNamingTheSignatureTokenIsStillRefused()
        {
            // The window's own data reads the Windows user's SID, which Mono lacks: these data stand in.
            var signature = new AppSignatureXmlDocumentObject();
            signature.SetData(new AppSignatureXmlObject(XElement.Parse(
                "<AppSig><ApplicationToken>" + signature.UserTokenId + "</ApplicationToken><UserCulture>en-US</UserCulture><SystemCulture>en-US</SystemCulture></AppSig>"), 1));
            var token = new AppSignatureXmlDocumentObject(signature.SaveToXmlDocument()).UserTokenId;
            Assert.False(string.IsNullOrEmpty(token));

            var licence = new AppLicenceXmlObject(new XElement("licence", new XAttribute("id", 1), new XAttribute("token", token),
                new XAttribute("application_id", Guid.NewGuid()), new XElement("limits")), 1);
            licence.GenerateEvent = new AppLicenceEventXmlObject(new XElement("Generation", new XAttribute("Date", DateTime.Now.Ticks), new XAttribute("UserId", 1)), 1);

            Assert.True(licence.IsValid());
            Assert.Equal(LicenceValidationStatus.InvalidAppToken, ApplicationManager.GetLicenceStatus(licence));
        }
    }
}
