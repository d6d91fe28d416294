/*
 * Checks that operator settings survive the routes the engine reads them through. Resize sizes are
 * converted to pixels, a watermark step goes through an XML save and load, an event command's node
 * without quoting attributes falls back to defaults, and rename patterns are normalized. The
 * resize test writes into the preferences of ConfigurationManager.Current, so it depends on the
 * user workspace living under the temporary folders that the other part of SettingsTests points
 * the environment at.
 */
using System.Xml.Linq;
using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>
    /// The operators' settings. A part of SettingsTests: the sizes are read through the
    /// current configuration's user preferences, in its temporary user folders.
    /// </summary>
    public partial class SettingsTests
    {
        [Fact]
        public void AResizeInInchesOrMillimetresGoesThroughTheInchAndTheUnitsResolution()
        {
            // The workspace is checked first because the resolutions table belongs to the current
            // configuration. The test overwrites the inch and millimetre entries in that shared
            // table and leaves them set for the rest of the process.
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            var resolutions = ConfigurationManager.Current.User.Preferences.Resolutions;
            resolutions[SizeUnits.Inch] = new UnitResolutionInfo { Unit = SizeUnits.Inch, Dpi = 96 };
            resolutions[SizeUnits.Millimetre] = new UnitResolutionInfo { Unit = SizeUnits.Millimetre, Dpi = 300 };
            // Worked figures: 4 in × 96 dpi = 384 px, and 100 mm ÷ 25.4 = 3.937 in, × 300 dpi =
            // 1181.1, which comes out as 1181 px. The expected values are worked without the 2000
            // passed in.
            var resize = new ResizeOperationInfo
            {
                Width = new DimensionInfo("Width", 4, SizeUnits.Inch),
                Height = new DimensionInfo("Height", 100, SizeUnits.Millimetre)
            };

            // The engine's resize asks for the frame in pixels.
            Assert.Equal(384, resize.GetPixelWidth(2000));
            Assert.Equal(1181, resize.GetPixelHeight(2000));
        }

        [Fact]
        public void ATextWatermarkSavedAndLoadedKeepsItsSettings()
        {
            // Every field gets a value so the round trip can show it was written and read back.
            // Margin and font size are nested objects whose Value is set in place, so the XML must
            // carry those sub-objects too.
            var watermark = new WatermarkOperationInfo { Text = "(c) me", Opacity = 40, DockLocation = WatermarkOperationInfo.DockLocations.BottomRight, IsBorderEnabled = true };
            watermark.MarginX.Value = 12;
            watermark.TextFont.FamilyName = "Arial";
            watermark.TextFont.FontSize.Value = 24;

            // As a command's step is written to the user's settings and read back by the engine.
            var loaded = (WatermarkOperationInfo)OperationInfo.LoadOperationFromXmlNode(watermark.SaveToXmlNode(1), 1);

            Assert.Equal("(c) me", loaded.Text);
            Assert.Equal(40, loaded.Opacity);
            Assert.Equal(WatermarkOperationInfo.DockLocations.BottomRight, loaded.DockLocation);
            Assert.True(loaded.IsBorderEnabled);
            Assert.Equal(12, loaded.MarginX.Value);
            Assert.Equal("Arial", loaded.TextFont.FamilyName);
            Assert.Equal(24, loaded.TextFont.FontSize.Value);
        }

        [Fact]
        public void AnEventCommandSavedWithoutPathQuotingKeepsTheDefaultQuotesAndSeparator()
        {
            // The node has only the event type and the enabled flag. With no quoting or separator
            // attributes, formatting two paths must fall back to wrapping each in double quotes
            // and joining them with a comma, giving "a","b".
            var node = new XElement("OC", new XAttribute("eventType", "AfterProcessing"), new XAttribute("enabled", "true"));

            var loaded = new OutputEventCommandInfo(node, 1);

            Assert.Equal("\"a\",\"b\"", loaded.GetFormattedPathes(new[] { "a", "b" }));
        }

        [Fact]
        public void NormalizingTheDefaultRenamePatternLeavesItAsItIs()
        {
            var pattern = RenameOutputRule.GetDefaultRenamePattern();

            // The default pattern must come back unchanged, while alternative tag names are mapped
            // to the ones it uses: <<FileName>> becomes <<name>> and <<index>> becomes
            // <<counter>>.
            Assert.Equal(pattern, RenameOutputRule.GetNormalizedPattern(pattern));
            Assert.Equal("<<name>>-<<counter>>", RenameOutputRule.GetNormalizedPattern("<<FileName>>-<<index>>"));
        }
    }
}
