/*
 * Checks the picker templates in the application settings. The shipped application.conf and the
 * settings built by the installer must describe the same categories and templates, and a first run
 * must not copy any template into the user's commands. Categories flattens each category into one
 * comparable string, so the comparison covers order, labels, localization flags, descriptions and
 * operation types.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Data;
using Xunit;

namespace Ixviro.Cooltweak.Configuration.Tests
{
    /// <summary>The tweak picker's templates in the application settings.</summary>
    public class TweakTemplatesTests
    {
        /// <summary>Each category as the picker reads it: its type, label and templates.</summary>
        private static string[] Categories(ApplicationSettings settings)
        {
            var templates = settings.Templates;
            // Each command id is resolved with Single, so an id that is missing from Commands or
            // appears there twice throws instead of being skipped.
            return templates.Categories.Select(category => string.Join(" ", new[] { category.CategoryType.ToString(), category.Label, category.IsLocalized.ToString() }
                .Concat(category.Commands.Select(id => templates.Commands.Single(c => c.Id == id))
                .Select(c => c.Label + ":" + c.IsLabelLocalized + ":" + c.Description + ":" + string.Join(",", c.Operations.Select(o => o.OperationType)))))).ToArray();
        }

        [Fact]
        public void TheInstalledApplicationSettingsHoldTheShippedTemplateOfEachOperator()
        {
            var shipped = ApplicationSettings.LoadFromXml(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.conf")));
            // The installer build takes an install folder, a version and a fresh id. It is saved
            // and reloaded so that both sides pass through the same LoadFromXml.
            var installed = ApplicationSettings.LoadFromXml(ApplicationSettings.BuildFromInstaller(@"C:\Program Files\Picture Tune\", ShortVersionInfo.FromVersion("3.0.0"), Guid.NewGuid(), true).SaveToXml());

            Assert.Equal(Categories(shipped), Categories(installed));
            Assert.Equal(new[] { CommandCategoryInfo.CategoryTypes.StaticList, CommandCategoryInfo.CategoryTypes.UserCommands }, shipped.Templates.Categories.Select(c => c.CategoryType).ToArray());
            // Single on each template's operations requires exactly one operator per template in
            // the first category, in the same order as InstallSettings.AvailableOperators.
            Assert.Equal(InstallSettings.AvailableOperators, shipped.Templates.Categories[0].Commands.Select(id => shipped.Templates.Commands.Single(c => c.Id == id).Operations.Single().OperationType));
            Assert.Equal("CommandTemplate_ImageResize", shipped.Templates.Commands[0].Label);
        }

        [Fact]
        public void AFirstRunGivesTheUserNoneOfThePickersTemplatesAsCommands()
        {
            var settings = ApplicationSettings.LoadFromXml(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.conf")));
            var folder = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));

            var user = ConfigurationManager.CheckUserWorkspaceAvailablity(settings, Path.Combine(folder, "user.conf"), Path.Combine(folder, "roaming.conf"));

            Assert.Empty(user.Commands);
            Assert.Empty(Assert.Single(user.ContextMenus).Items);
            Directory.Delete(folder, true);
        }
    }
}
