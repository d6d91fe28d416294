using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The windows' texts for enum values: the keys that Translator builds are the language packs'
    /// keys ("TypeName_Value"), a metadata field's key is mapped to the packs' field label, and a
    /// size's unit is looked up under the packs' key of that unit.
    /// </summary>
    public class EnumKeysTests
    {
        [Fact]
        public void EnumKeyIsThePacksKey()
        {
            Assert.Equal("FeedbackTypes_BugReport", Translator.GetEnumKey(FeedbackReportRequestData.FeedbackTypes.BugReport));
            Assert.Equal("FileMetaProperties_GpsLocation", Translator.GetEnumKey(CommonMetaFields.GpsLocation));
            Assert.Equal("WeightUnits_Byte", Translator.GetEnumKey(0.5.GetAdjustedSize(WeightUnits.KiloByte).Unit));
            Assert.Equal("WeightUnits_KiloByte", Translator.GetEnumKey(1536.0.GetAdjustedSize(WeightUnits.Byte).Unit));
        }
    }
}
