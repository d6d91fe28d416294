/*
 * Loads built language packs from files beside the test binaries, the way the program does, and
 * checks their metadata, strings and embedded flag image. Each theory row names a pack file and
 * the culture, version, contributors and about-window title it must carry. The second test checks
 * that missing flags, resources, assemblies or packages give null instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixviro.Cooltweak.Localization;
using Xunit;

namespace Ixviro.Cooltweak.Localization.Tests
{
    public class LanguagePackTests
    {
        // Loads a pack as the program's LocalizationManager does: the file's exported type that
        // implements IPackageLoader, created and asked for its package.
        private static ILocalizedPackage Load(string fileName, out Assembly asm)
        {
            asm = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
            // First throws if no exported type implements the loader interface, so a file that is
            // not a pack fails here. The interface is found by its full name.
            var loaderType = asm.GetExportedTypes().First(t => t.GetInterface("Ixviro.Cooltweak.Localization.IPackageLoader") != null);
            var loader = (IPackageLoader)asm.CreateInstance(loaderType.FullName);
            return loader.LoadLocalizedPackage();
        }

        [Theory]
        [InlineData("cooltweak.064d5195-f07b-4d5e-b1d5-509efc6db3a4.es-ES.locale", "es-ES", "2.1.0", "Pablo Serrano|Diego Molina", "Acerca de CoolTweak")]
        [InlineData("cooltweak.20ff4ccd-b5db-487d-baf6-ec346a5d5095.pt-PT.locale", "pt-PT", "2.1.0", "Alex Rivera", "Sobre CoolTweak")]
        [InlineData("cooltweak.636122173623094601.it-IT.locale", "it-IT", "3.0.0", "Giulia Ferraro|Marco Bellini|Luca Moretti|Sara Conti", "A proposito di CoolTweak")]
        [InlineData("cooltweak.636166597722803110.pt-PT.locale", "pt-PT", "3.1.0", "Tomas Ferreira|Jean Martel", "Sobre CoolTweak")]
        [InlineData("cooltweak.636323655523045276-0.it-IT.locale", "it-IT", "3.3.0", "Marta Bianchi|Luc Martin|Tom Fields|Marco Verdi", "A proposito di CoolTweak")]
        [InlineData("cooltweak.636166597624405577.es-ES.locale", "es-ES", "3.1.0", "Carlos Mendez|Pablo Ortega|Luis Romero", "Acerca de CoolTweak")]
        public void LanguagePackLoadsFromItsLocaleFile(string fileName, string culture, string version, string contributors, string aboutTitle)
        {
            var package = Load(fileName, out var asm);

            // The built file carries the name the program gives a downloaded pack, and the scan
            // reads the culture back from it.
            Assert.Equal(string.Format("cooltweak.{0}.{1}.locale", package.Id, package.Culture), fileName);
            // Culture is compared by Name, which is the same culture code that appears in the file
            // name.
            Assert.Equal(culture, package.Culture.Name);
            Assert.Equal(version, package.Version);
            // The contributors come as one pipe-separated string and are compared, in order, with
            // the labels the pack returns.
            Assert.Equal(contributors.Split('|'), package.Contributors.Values.Select(c => c.Label));
            Assert.Equal(aboutTitle, package.Values["AboutWindow_Title"].Value);
            Assert.Equal(culture, package.Values["Common_Culture"].Value);
            // A floor of more than 1000 strings catches a pack that loaded only a few entries.
            Assert.True(package.Values.Count > 1000);

            using (var flag = package.GetPackageFlag(asm))
            {
                var header = new byte[4];
                Assert.Equal(4, flag.Read(header, 0, 4));
                // The flag stream must start with the four-byte PNG signature: 0x89 followed by
                // the letters PNG.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, header);
            }
        }

        [Fact]
        public void MissingFlagOrAssemblyGivesNoStream()
        {
            var package = Load("cooltweak.636122173623094601.it-IT.locale", out var asm);

            // Each of these gives null: a flag path that names no resource, an unknown resource
            // name, a null name, a null assembly and a null package. The last two are calls on
            // null receivers, so these helpers handle null themselves rather than throw.
            Assert.Null(new LocalizedPackage("x", package.Culture, "", "1") { FlagPath = "xx.png" }.GetPackageFlag(asm));
            Assert.Null(asm.GetResourceStream("IT.PNG"));
            Assert.Null(asm.GetResourceStream(null));
            Assert.Null(package.GetPackageFlag(null));
            Assert.Null(((ILocalizedPackage)null).GetPackageFlag(asm));
            Assert.Null(((Assembly)null).GetAllResourceNames());
        }
    }
}
