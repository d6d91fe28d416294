/*
 * Checks two things of the shell context-menu handler. First, registering it writes its class id
 * under the folder, folder-background and all-files context-menu keys of the classes root, and
 * unregistering removes those keys again. Second, the menu's texts follow the thread's UI culture.
 * The culture test switches CurrentUICulture and restores it in finally, so later tests on the
 * same thread keep their culture.
 */
using System.Globalization;
using System.Threading;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Cooltweak.ContextMenuHandler.v3_3_0;
using Microsoft.Win32;
using Xunit;

namespace ContextMenuHandler.Tests
{
    public class ExplorerMenuTests
    {
        /// <summary>Under Mono the registry is kept in files (/etc/mono/registry).</summary>
        [Fact]
        public void Registration_WritesTheFolderBackgroundAndFileKeys_UnregistrationRemovesThem()
        {
            // RegisterServer names the subkey after the product and its installed version, so the
            // same name is built here to find it.
            var name = InstallSettings.ProductName + "-" + ConfigurationManager.GetInstalledApplicationVersion();
            var keys = new[] { @"Directory\shellex\ContextMenuHandlers\", @"Directory\Background\shellex\ContextMenuHandlers\", @"*\shellex\ContextMenuHandlers\" };

            Handler.RegisterServer(typeof(Handler));
            foreach (var key in keys)
                using (var registered = Registry.ClassesRoot.OpenSubKey(key + name))
                    Assert.Equal(InstallSettings.ShellHandlerId.ToString("B"), registered.GetValue(""));

            Handler.UnregisterServer(typeof(Handler));
            foreach (var key in keys)
                Assert.Null(Registry.ClassesRoot.OpenSubKey(key + name));
        }

        /// <summary>
        /// The handler's root label, its "Customize" entry (a localized ContextMenuItemInfo) and
        /// the new menu's name in the editor, in the built-in languages.
        /// </summary>
        [Theory]
        [InlineData("en-US", "CoolTweak!", "Customize", "New menu")]
        [InlineData("fr-FR", "CoolTweak !", "Personnaliser", "Nouveau menu")]
        public void MenuLabels_ShowTheTextsOfTheUiLanguage(string culture, string root, string customize, string newMenu)
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                var customizeItem = new ContextMenuItemInfo();
                // The label is set from the key "Customize", and Label must give its translation,
                // for example "Personnaliser" under fr-FR.
                customizeItem.SetLabel("Customize", true);

                Assert.Equal(root, CoreTranslator.TryGetString("ContextMenuRootLabel"));
                Assert.Equal(customize, customizeItem.Label);
                Assert.Equal(newMenu, CoreTranslator.GetString("MenuItem"));
            }
            finally
            {
                // Restored even when an assert fails, so a failed case does not leave French texts
                // for the next test.
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }
    }
}
