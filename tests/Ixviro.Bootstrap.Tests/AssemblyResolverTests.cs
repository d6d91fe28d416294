using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Ixviro.Bootstrap.Tests
{
    public class AssemblyResolverTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "bootstrap-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch { }
        }

        // Writes an empty assembly of the given name and version to root/folder/name.dll.
        string Emit(string folder, string name, string version)
        {
            var dir = Path.Combine(root, folder);
            Directory.CreateDirectory(dir);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName(name) { Version = new Version(version) }, AssemblyBuilderAccess.Save, dir);
            // The module's file has the assembly's file name, so Save writes a single file holding
            // the manifest.
            builder.DefineDynamicModule(name, name + ".dll");
            builder.Save(name + ".dll");
            return Path.Combine(dir, name + ".dll");
        }

        /// <summary>
        /// Loaded assemblies stay in the AppDomain, so every test uses fresh names to keep from
        /// meeting another's.
        /// </summary>
        static string NewName() { return "Lib" + Guid.NewGuid().ToString("N"); }

        T Bound<T>(T resolver, bool recursive = true, string pattern = @"\.dll$") where T : AssemblyResolverBase
        {
            Directory.CreateDirectory(root);
            Assert.True(resolver.AddIncludedDirectory(new AssemblyResolverDirectory(root, recursive, new List<string> { pattern })));
            return resolver;
        }

        [Fact]
        public void VersionResolverPicksHighestVersionInFolder()
        {
            var name = NewName();
            Emit("a", name, "1.0.0.0");
            var best = Emit("b", name, "3.1.0.0");
            Emit("c", name, "2.5.0.0");
            // Distractors: another name with a higher version, and a file of the right name that
            // is not an assembly and must be skipped.
            Emit("d", NewName(), "9.0.0.0");
            Directory.CreateDirectory(Path.Combine(root, "e"));
            File.WriteAllText(Path.Combine(root, "e", name + ".dll"), "not an assembly");

            var result = Bound(new AssemblyVersionResolver()).ResolveAssemblyPathByName(new AssemblyName(name));

            Assert.Equal(best, result.Path);
            Assert.Equal("3.1.0.0", result.Version);
        }

        [Fact]
        public void DirectoryRulesLimitWhatIsScanned()
        {
            var name = NewName();
            // An empty folder name writes to root itself.
            var top = Emit("", name, "1.0.0.0");
            Emit("sub", name, "2.0.0.0");

            // Not recursive: the higher version in the subfolder is not seen.
            Assert.Equal(top, Bound(new AssemblyVersionResolver(), recursive: false).ResolveAssemblyPathByName(new AssemblyName(name)).Path);
            // A file that matches no pattern is skipped; a name found nowhere gives null.
            Assert.Null(Bound(new AssemblyVersionResolver(), pattern: @"\.exe$").ResolveAssemblyPathByName(new AssemblyName(name)));
            Assert.Null(Bound(new AssemblyVersionResolver()).ResolveAssemblyPathByName(new AssemblyName(NewName())));
            // A folder that does not exist is not included.
            Assert.False(new AssemblyVersionResolver().AddIncludedDirectory(new AssemblyResolverDirectory(Path.Combine(root, "missing"))));
        }

        [Fact]
        public void TildeBackslashPathResolvesUnderRootDirectory()
        {
            Directory.CreateDirectory(root);
            var resolver = new AssemblyVersionResolver { RootDirectory = root };
            var absolute = typeof(AssemblyResolverBase).GetMethod("GetAbsoluteDirectoryPath", BindingFlags.Instance | BindingFlags.NonPublic);

            // "~\lib" keeps its separator: the root's lib folder, not a sibling named "<root>lib".
            Assert.Equal(Path.GetFullPath(root + "\\lib"), absolute.Invoke(resolver, new object[] { "~\\lib" }));
        }

        [Fact]
        public void SignedResolverRefusesUnsignedAssemblyUnlessNotValidatable()
        {
            var name = NewName();
            Emit("a", name, "1.0.0.0");
            // Emit gives no strong name, so this assembly is unsigned.
            var resolver = Bound(new AssemblySignedVersionResolver(new List<string> { "0,36,0,0" }, "key", "thumb", false));

            // A refused assembly gives a result with a null Path, not null as for a name found
            // nowhere.
            Assert.Null(resolver.ResolveAssemblyPathByName(new AssemblyName(name)).Path);

            resolver.NonValidatableAssemblies.Add(name);
            Assert.NotNull(resolver.ResolveAssemblyPathByName(new AssemblyName(name)).Path);
        }

        [Fact]
        public void BoundResolverLoadsMissingAssembliesAndRecordsThem()
        {
            var name = NewName();
            var other = NewName();
            Emit("a", name, "1.0.0.0");
            var best = Emit("b", name, "2.0.0.0");
            Emit("c", other, "1.0.0.0");
            var resolver = Bound(new AssemblyVersionResolver());
            resolver.Bind();
            // The second Bind is checked at the end: one Unbind must still stop all answers.
            resolver.Bind();
            try
            {
                // The name is outside the probing paths, so loading it goes through the resolver,
                // which picks 2.0.0.0.
                Assert.Equal(new Version(2, 0, 0, 0), Assembly.Load(name).GetName().Version);
                // A second request for the same name is served from the recorded binding.
                var again = (Assembly)typeof(AssemblyResolverBase)
                    .GetMethod("ResolveAssemblyByName", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(resolver, new object[] { new AssemblyName(name) });
                Assert.Equal(new Version(2, 0, 0, 0), again.GetName().Version);
                var binding = Assert.Single(resolver.GetAllAssemblyBindings());
                Assert.Equal(best, binding.ResolvedAssembly.Path);
                // Two requests: Assembly.Load and the direct call.
                Assert.Equal(2, binding.ResolveRequestCount);
            }
            finally
            {
                // Unbound in finally so a failed check does not leave the resolver answering for
                // later tests.
                resolver.Unbind();
            }
            // Bound twice, unbound once: the resolver no longer answers.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load(other));
        }
    }
}
