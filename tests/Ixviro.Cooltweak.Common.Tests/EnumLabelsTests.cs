using Ixviro.Core;
using Ixviro.Core.Enums;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// A size's unit, as the windows show it, is looked up under the packs' key of that unit.
    /// </summary>
    public class EnumLabelsTests
    {
        [Fact]
        public void AdjustedWeightUnitTakesThePacksKey()
        {
            Assert.Equal("WeightUnits_Byte", Translator.GetEnumKey(0.5.GetAdjustedSize(WeightUnits.KiloByte).Unit));
            Assert.Equal("WeightUnits_KiloByte", Translator.GetEnumKey(1536.0.GetAdjustedSize(WeightUnits.Byte).Unit));
        }
    }
}
