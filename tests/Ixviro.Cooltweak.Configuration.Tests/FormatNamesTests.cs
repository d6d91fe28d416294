using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The compression entries write their format's name, as the statistics, the end report and
    /// the script's format macro do: the name the format enum declares.
    /// </summary>
    public class FormatNamesTests
    {
        [Fact]
        public void ACompressionEntryIsSavedUnderItsFormatsDeclaredNameAndReadBack()
        {
            var node = new JpegFileCompressionInfo { Quality = 70 }.SaveToXmlNode(1);

            Assert.Equal("Jpeg", node.Attribute("name").Value);
            Assert.Equal(70, Assert.IsType<JpegFileCompressionInfo>(FileCompressionInfo.Get(node, 1)).Quality);
        }
    }
}
