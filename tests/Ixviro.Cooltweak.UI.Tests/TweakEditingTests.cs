using System;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Cooltweak.UI.Controls.OutputOptions;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.ViewModels;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    /// <summary>
    /// The menu editor's editing of a command made from a template of the tweak picker. The
    /// command editor's hosts (the step list, the output options) hold WPF fields, so the steps'
    /// and the quality panel's view models are driven as the hosts drive them.
    /// </summary>
    [Collection("Menu editor")]
    public class TweakEditingTests
    {
        static TweakEditingTests()
        {
            UserFolders.PointAtATemporaryFolder();
        }

        [Fact]
        public void AResizeTweakPickedForANewMenuIsEditedSavedAndReloaded()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            ApplicationStatistics.InitializeReport(ApplicationStatistics.AppStatTargets.MenuEditor);
            var user = ConfigurationManager.Current.User;

            // New menu, "With a tweak", the resize template, OK: the item is added with its command.
            var picker = new TweakPickerBoxVM();
            picker.Initialize(TweakPickerBoxVM.PickContexts.CreateMenu);
            picker.SelectedTweak = picker.SelectedCategoriesTweaks.First(t => t.Id == new Guid("c66dfe44-4974-4948-83fc-b211836d5e9c"));
            var menu = new ContextMenuVM(user.ContextMenus.First(), user.Commands);
            var item = GlobalManager.AddNewContextMenuChild(menu.RootItem, "Resize", false, picker.GetSelectedCommand());
            var command = user.Commands.Single(c => c.Id == item.CommandId);

            // The command panel: its step and its quality options load the template's values.
            var resize = new OperatorResizeVM(command.Operations.Single());
            Assert.Equal(1000, resize.FrameWidth);
            Assert.Equal(SizeUnits.Pixel, resize.SelectedWidthUnit);
            Assert.Equal(ResizeOperationInfo.ResizingModes.InnerFramed, resize.SelectedResizingMode);
            var quality = new QualityPropertiesPanelVM();
            quality.Load(command.SingleFileOutputOptions, command.MultipleFileOutputOptions);

            // Edits, saved into the command as the editor does on each change.
            resize.FrameWidth = 640;
            resize.SelectedHeightUnit = SizeUnits.Percent;
            quality.SelectedCompressionOption = FileOutputCompressionInfo.CompressionOptions.Manual;
            command.Operations.Clear();
            command.Operations.Add(resize.GetOperation());
            command.MultipleFileOutputOptions = quality.SaveTo(command.MultipleFileOutputOptions);

            // The window's Save: the user's file gets the commands, and a reload gives them back.
            var settings = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true);
            settings.Commands.Clear();
            foreach (var c in user.Commands)
                settings.Commands.Add(c);
            GlobalManager.SaveUserSettings(settings);
            var reloaded = ConfigurationManager.LoadUserSettings(ConfigurationManager.Current.UserLocalConfigFilePath, true)
                                               .Commands.Single(c => c.Id == command.Id);

            var operation = (ResizeOperationInfo)reloaded.Operations.Single();
            Assert.Equal(640, operation.Width.Value);
            Assert.Equal(SizeUnits.Percent, operation.Height.Unit);
            Assert.Equal(FileOutputCompressionInfo.CompressionOptions.Manual, reloaded.MultipleFileOutputOptions.CompressionOptions.CompressionOption);
            Assert.Equal(@".\Picture Tune", reloaded.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
        }

        [Fact]
        public void AResizeStepLoadsEachStoredSizeUnderItsOwnUnit()
        {
            var resize = new OperatorResizeVM(new ResizeOperationInfo
            {
                Width = new DimensionInfo { Name = "Width", Unit = SizeUnits.Twip, Value = 100000 },
                Height = new DimensionInfo { Name = "Height", Unit = SizeUnits.Inch, Value = 2.5 }
            });

            Assert.Equal(100000, resize.FrameWidth);
            Assert.Equal(2.5, resize.FrameHeight);
        }
    }
}
