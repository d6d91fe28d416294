using System;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Xunit;

namespace Ixviro.Cooltweak.UI.Tests
{
    [CollectionDefinition("Menu editor", DisableParallelization = true)]
    public class MenuEditorCollection { }

    /// <summary>
    /// The menu editor's tweak picker over the shipped application settings, apart from
    /// the other tests that make the user's settings file; the user's folders are pointed at a
    /// temporary folder first.
    /// </summary>
    [Collection("Menu editor")]
    public class TweakPickerTemplatesTests
    {
        static TweakPickerTemplatesTests()
        {
            UserFolders.PointAtATemporaryFolder();
        }

        [Fact]
        public void OnAFirstRunANewMenuIsOfferedATemplateForEachOperatorAndTheUsersCommands()
        {
            ConfigurationManager.CheckUserWorkspaceAvailablity();
            var picker = new TweakPickerBoxVM();

            // New menu, "With a tweak".
            picker.Initialize(TweakPickerBoxVM.PickContexts.CreateMenu);

            Assert.Equal(2, picker.TweakCategories.Count);
            var templates = picker.SelectedCategoriesTweaks.ToList();
            var picked = templates.Select(t => { picker.SelectedTweak = t; return picker.GetSelectedCommand(); }).ToList();
            Assert.Equal(InstallSettings.AvailableOperators, picked.Select(c => c.Operations.Single().OperationType));
            // OK gives a copy of the template under an id of its own, which the menu item names.
            Assert.DoesNotContain(picked, c => templates.Any(t => t.Id == c.Id) || c.Id == Guid.Empty);
            // The user's templates are the commands of the first menu, empty on a first run.
            picker.SelectedTweakCategory = picker.TweakCategories[1];
            Assert.Empty(picker.SelectedCategoriesTweaks);
            Assert.Null(picker.GetSelectedCommand());
        }
    }
}
