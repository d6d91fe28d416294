using Ixviro.Cooltweak.Web.Requests;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The windows' texts for enum values: the keys that Translator builds are the language packs'
    /// keys ("TypeName_Value"), and a metadata field's key is mapped to the packs' field label.
    /// </summary>
    public class EnumKeysTests
    {
        [Fact]
        public void EnumKeyIsThePacksKey()
        {
            Assert.Equal("FeedbackTypes_BugReport", Translator.GetEnumKey(FeedbackReportRequestData.FeedbackTypes.BugReport));
            Assert.Equal("FileMetaProperties_GpsLocation", Translator.GetEnumKey(CommonMetaFields.GpsLocation));
        }
    }
}
