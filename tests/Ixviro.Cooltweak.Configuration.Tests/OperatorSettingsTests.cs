using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The operators' settings (issue 22). A part of SettingsTests: the sizes are read through the
    /// current configuration's user preferences, in its temporary user folders.
    /// </summary>
    public partial class SettingsTests
    {
        [Fact]
        public void AResizeInInchesOrMillimetresGoesThroughTheInchAndTheUnitsResolution()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            var resolutions = ConfigurationManager.Current.User.Preferences.Resolutions;
            resolutions[SizeUnits.Inch] = new UnitResolutionInfo { Unit = SizeUnits.Inch, Dpi = 96 };
            resolutions[SizeUnits.Millimetre] = new UnitResolutionInfo { Unit = SizeUnits.Millimetre, Dpi = 300 };
            var resize = new ResizeOperationInfo
            {
                Width = new DimensionInfo("Width", 4, SizeUnits.Inch),
                Height = new DimensionInfo("Height", 100, SizeUnits.Millimetre)
            };

            // The engine's resize asks for the frame in pixels.
            Assert.Equal(384, resize.GetPixelWidth(2000));
            Assert.Equal(1181, resize.GetPixelHeight(2000));
        }
    }
}
