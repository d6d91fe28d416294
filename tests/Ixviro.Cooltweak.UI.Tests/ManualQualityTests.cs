using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.OutputOptions;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    public class ManualQualityTests
    {
        // The command editor's quality panel under Manual (its output options host holds WPF
        // fields): the quality entered in the encoder's panel is the JPEG entry that the command
        // hands the engine.
        [Fact]
        public void AManualJpegQualityEnteredInTheEncoderPanelReachesTheCommand()
        {
            var command = new CommandInfo();
            command.MultipleFileOutputOptions.CompressionOptions = new FileOutputCompressionInfo { CompressionOption = FileOutputCompressionInfo.CompressionOptions.Manual };
            var quality = new QualityPropertiesPanelVM();
            quality.Load(command.SingleFileOutputOptions, command.MultipleFileOutputOptions);

            Assert.True(quality.IsEncoderOptionsVisible);
            quality.Encoders.Single(e => e.IsJpegEncoderVisible).JpegQuality = 45;
            var compression = quality.SaveTo(new OutputInfo()).CompressionOptions;

            Assert.Equal(FileOutputCompressionInfo.CompressionOptions.Manual, compression.CompressionOption);
            Assert.Equal(45, compression.Encoders.OfType<JpegFileCompressionInfo>().Single().Quality);
        }
    }
}
