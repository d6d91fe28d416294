using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ixviro.Bootstrap
{
    /// <summary>
    /// This class represents an assembly resolver.
    /// </summary>
    [Serializable]
    public abstract class AssemblyResolverBase
    {
        #region FIELDS

        /// <summary>
        /// Holds the resolver ID.
        /// </summary>
        private readonly Guid resolverId = Guid.NewGuid();

        /// <summary>
        /// Holds resolved assemblies.
        /// </summary>
        private readonly IDictionary<string, AssemblyBindingInfo> resolvedAssemblies = new Dictionary<string, AssemblyBindingInfo>();

        /// <summary>
        /// Holds the resolved assemblies lock.
        /// </summary>
        private readonly object resolvedAssembliesLock = new object();


        /// <summary>
        /// Holds whether the resolver is already bound.
        /// </summary>
        private bool isBound;

        /// <summary>
        /// Holds the root directory.
        /// </summary>
        private string rootDirectory;

        /// <summary>
        /// Holds the binding date.
        /// </summary>
        private DateTime bindingDate = DateTime.Now;


        /// <summary>
        /// Holds the included directories.
        /// </summary>
        private readonly IList<AssemblyResolverDirectory> includedDirectories = new List<AssemblyResolverDirectory>();

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Creates a new assembly resolver.
        /// </summary>
        /// <param name="autoBind">Indicates whether the resolver will bind automatically.</param>
        protected AssemblyResolverBase(bool autoBind)
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code, so
            // the executing assembly's folder serves as the root instead.
            var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // The RootDirectory setter silently ignores a value that is empty or names a folder
            // that does not exist, leaving the previous root in place.
            RootDirectory = Path.GetDirectoryName(entryAssembly.Location);
            Trace("Root directory is " + RootDirectory);
            Trace("App domain base directory is " + AppDomain.CurrentDomain.BaseDirectory);
            // With autoBind the resolver subscribes during construction, before a subclass
            // constructor has run and before any directories are included.
            if (autoBind)
                Bind();
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Binds the resolver.
        /// </summary>
        public void Bind()
        {
            // Without this guard a second call would subscribe ResolveAssembly again, and the
            // handler would run twice per failed load.
            if (isBound)
                return;

            BindingDate = DateTime.Now;
            Trace("Binding resolver");

            // Bind to the assembly resolve event.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            // The flag is only set after the subscription succeeds, so Bind and Unbind stay
            // paired.
            isBound = true;
        }

        /// <summary>
        /// Unbinds the resolver.
        /// </summary>
        public void Unbind()
        {
            if (!isBound)
                return;

            Trace("Unbinding resolver");

            // Unbind to the assembly resolve event.
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
            isBound = false;
        }

        /// <summary>
        /// Resolves an assembly path from its name.
        /// </summary>
        /// <param name="assemblyName">The assembly name.</param>
        public virtual AssemblyFileInfo ResolveAssemblyPathByName(AssemblyName assemblyName)
        {
            try
            {
                Trace("Resolving assembly path by name " + (assemblyName == null ? null : assemblyName.FullName));

                // Proceed on performing the resolve request
                var lockObj = new object();
                // The resolver and the target name are bundled into one object that the parallel
                // lambdas below capture.
                var parameters = new
                {
                    resolver = this,
                    targetName = assemblyName
                };

                // Test if the request is acceptable
                if (!IsAcceptableResolveRequest(parameters.targetName))
                {
                    Trace("Resolve request is not acceptable");
                    return null;
                }

                // Creates a list to hold possible results
                var possibleResults = new List<string>();

                // Iterate through all included directories

                Parallel.ForEach (IncludedDirectories, (directory) =>
                {
                   {
                       // Gets absolute path
                       var absolutePath = parameters.resolver.GetAbsoluteDirectoryPath(directory.Path);
                       parameters.resolver.Trace("Scanning " + absolutePath);

                       // Iterates through files
                       Parallel.ForEach (Directory.GetFiles(absolutePath, "*.dll", directory.BrowseRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly), (fileName) =>
                       {
                            // Test if the file name is acceptable
                            if (!directory.IsValidFileName(fileName))
                                return;

                            // Test for acceptable assemblies
                            if (!parameters.resolver.IsAcceptableAssemblyByPath(parameters.targetName, fileName))
                                return;

                            parameters.resolver.Trace("Found possible assembly " + fileName);

                            // Adds the assembly to list
                            lock (lockObj)
                            {
                                // Both loops run in parallel and add here concurrently, so the
                                // lock is required because List is not thread-safe. The order of
                                // possibleResults is therefore not deterministic, and
                                // SelectAssembly must not depend on it.
                                possibleResults.Add(fileName);
                            }

                       });
                   }
                });


                // Selects the assembly.
                return SelectAssembly(parameters.targetName, possibleResults);
            }
            catch (Exception ex)
            {
                // Any exception ends the whole request with null. An example is GetFiles on a
                // folder removed since it was included, wrapped in the AggregateException from
                // Parallel.ForEach.
                Trace("Could not resolve assembly path by name " + (assemblyName == null ? null : assemblyName.FullName), ex);
            }

            // Return nothing
            return null;
        }

        /// <summary>
        /// Reads an assembly name out of path.
        /// </summary>
        /// <param name="path">The path.</param>
        protected AssemblyName ReadAssemblyName(string path)
        {
            AssemblyName assemblyName;
            // Empty or missing paths return null without throwing, so callers need to handle null
            // only.
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path))
                return null;
            try
            {
                // This throws for files that are not managed assemblies. Those files are logged
                // and yield null.
                assemblyName = AssemblyName.GetAssemblyName(path);
            }
            catch (Exception ex)
            {
                Trace("Could not read assembly name from path " + path, ex);
                assemblyName = null;
            }
            return assemblyName;
        }

        /// <summary>
        /// Selects an assembly.
        /// </summary>
        /// <param name="assemblyName">The assembly name to look for.</param>
        /// <param name="assemblyList">The list of assemblies.</param>
        /// <returns>An AssemblyFileInfo instance representing the matching assembly.</returns>
        protected abstract AssemblyFileInfo SelectAssembly(AssemblyName assemblyName, IList<string> assemblyList);

        /// <summary>
        /// Tests whether an assembly is acceptable by path.
        /// </summary>
        /// <param name="assemblyName">The assembly name the assembly is to be checked for.</param>
        /// <param name="assemblyPath">The absolut path to the assembly.</param>
        /// <returns>A value indicating whether an assembly is acceptable by a certain path or not.</returns>
        protected abstract bool IsAcceptableAssemblyByPath(AssemblyName assemblyName, string assemblyPath);

        /// <summary>
        /// Tests whether the assembly resolver accepts a resolve request.
        /// </summary>
        /// <param name="assemblyName">Defines the assembly name to look for.</param>
        /// <returns>A value indicating whether the assembly resolver should accecpt the resolve request.</returns>
        protected virtual bool IsAcceptableResolveRequest(AssemblyName assemblyName)
        {
            return true;
        }

        /// <summary>
        /// Resolves an assembly by its name.
        /// </summary>
        /// <param name="assemblyName">The assembly name to resolve.</param>
        /// <returns>The assembly if the specified assembly name could be resolved, null otherwise.</returns>
        protected virtual Assembly ResolveAssemblyByName(AssemblyName assemblyName)
        {
            if (assemblyName == null)
                return null;

            try
            {
                Trace("Resolving assembly " + assemblyName.FullName);

                // Test if the request is acceptable
                if (!IsAcceptableResolveRequest(assemblyName))
                {
                    Trace("Resolve request is not acceptable");
                    return null;
                }

                // Use an already present binding info
                var bindingInfo = GetResolvedAssemblyBindingInfo(assemblyName);
                // A name seen before is never rescanned. This holds even when the earlier lookup
                // found nothing, because then the cached path is empty and the result is null
                // again.
                if (bindingInfo != null)
                {
                    // Increment resolve request
                    bindingInfo.AddResolvedRequest();

                    string filePath = null;
                    if (bindingInfo.ResolvedAssembly != null && !string.IsNullOrEmpty(bindingInfo.ResolvedAssembly.Path))
                    {
                        filePath = bindingInfo.ResolvedAssembly.Path;
                        Trace("Using already present path " + bindingInfo.ResolvedAssembly);
                    }

                    // Test if the file exists
                    if (string.IsNullOrEmpty(filePath))
                        return null;

                    // If the cached file has been deleted since, LoadFile throws and the outer
                    // catch turns that into null.
                    return Assembly.LoadFile(filePath);
                }

                // Resolve path of the file
                var stopwatch = Stopwatch.StartNew();
                var assemblyPath = ResolveAssemblyPathByName(assemblyName);
                stopwatch.Stop();
                Trace("Resolved assembly path " + assemblyPath);
                // The result is recorded even when assemblyPath is null, so the failed lookup is
                // cached along with its scan time in milliseconds.
                GetOrAddResolvedAssemblyBindingInfo(assemblyName).SetResolvedAssembly(assemblyPath, stopwatch.ElapsedMilliseconds);

                // Try to load the assembly
                try
                {
                    // The load happens after the path is cached, so a file that fails to load is
                    // still remembered as resolved to that path.
                    return assemblyPath != null && !string.IsNullOrEmpty(assemblyPath.Path) ? Assembly.LoadFile(assemblyPath.Path) : null;
                }
                catch (Exception ex)
                {
                    Trace("Could not load assembly " + assemblyPath, ex);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Trace("Could not resolve assembly " + assemblyName.FullName, ex);
                return null;
            }
        }



        /// <summary>
        /// Gets a resolved assembly binding info instance firsthand - even if no binding info was created.
        /// </summary>
        /// <param name="assemblyName">The assembly name to add.</param>
        /// <returns>An AssemblyBindingInfo instance.</returns>
        private AssemblyBindingInfo GetOrAddResolvedAssemblyBindingInfo(AssemblyName assemblyName)
        {
            if (assemblyName == null || string.IsNullOrEmpty(assemblyName.FullName))
                return null;

            lock (resolvedAssembliesLock)
            {
                // Try to fetch existing binding info.
                AssemblyBindingInfo bindingInfo = null;
                // Entries are keyed by full name, so different versions or public key tokens of
                // one assembly get separate entries.
                if (!resolvedAssemblies.TryGetValue(assemblyName.FullName, out bindingInfo))
                {
                    bindingInfo = new AssemblyBindingInfo(assemblyName);
                    resolvedAssemblies.Add(assemblyName.FullName, bindingInfo);
                }

                return bindingInfo;
            }
        }

        /// <summary>
        /// Gets all assembly bindings.
        /// </summary>
        public IList<AssemblyBindingInfo> GetAllAssemblyBindings()
        {
            lock (resolvedAssembliesLock)
            {
                var list = new List<AssemblyBindingInfo>();
                foreach (var binding in resolvedAssemblies.Values)
                    list.Add(new AssemblyBindingInfo(binding));
                return list;
            }
        }

        /// <summary>
        /// Gets a resolved assembly binding info instance.
        /// </summary>
        /// <param name="assemblyName">The assembly name to look for.</param>
        /// <returns>An AssemblyBindingInfo instance.</returns>
        private AssemblyBindingInfo GetResolvedAssemblyBindingInfo(AssemblyName assemblyName)
        {
            if (assemblyName == null || string.IsNullOrEmpty(assemblyName.FullName))
                return null;

            lock (resolvedAssembliesLock)
            {
                AssemblyBindingInfo bindingInfo = null;
                resolvedAssemblies.TryGetValue(assemblyName.FullName, out bindingInfo);
                return bindingInfo;
            }
        }


        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets the binding date.
        /// </summary>
        public DateTime BindingDate
        {
            get { return bindingDate; }
            private set { bindingDate = value; }
        }


        /// <summary>
        /// Gets or sets the root directory.
        /// </summary>
        public string RootDirectory
        {
            get { return rootDirectory; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                var path = Path.GetFullPath(value);
                if (!Directory.Exists(path))
                    return;
                // GetAbsoluteDirectoryPath removes exactly one trailing character, so the root
                // must always end in a separator.
                if (!path.EndsWith("/") && !path.EndsWith("\\"))
                    path = path + "\\";
                rootDirectory = path;
            }
        }

        /// <summary>
        /// Gets or sets the included directories.
        /// </summary>
        protected IList<AssemblyResolverDirectory> IncludedDirectories
        {
            get
            {
                return includedDirectories;
            }
            set
            {
                // Assigning replaces the whole set. Entries that are null or whose folder does not
                // exist at this moment are dropped without notice.
                includedDirectories.Clear();
                if (value == null)
                    return;
                foreach (var include in value)
                    AddIncludedDirectory(include);
            }
        }

        #endregion


        #region EVENT METHODS

        /// <summary>
        /// Event method for assembly resolve event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="event">The event parameters.</param>
        /// <returns>The resolved assembly instance.</returns>
        private Assembly ResolveAssembly(object sender, ResolveEventArgs @event)
        {
            return ResolveAssemblyByName(new AssemblyName(@event.Name));
        }

        #endregion

        protected virtual string GetAbsoluteDirectoryPath (string path)
        {
            if (string.IsNullOrEmpty(path)) return path;

            // This drops the trailing separator kept by RootDirectory. For example, with a root of
            // "C:\App\" and ".\lib", the result is "C:\App" + "\lib" = "C:\App\lib".
            var fullPath = RootDirectory.Substring (0, RootDirectory.Length - 1);

            if (path.StartsWith ("~\\"))
                path = fullPath + path.Substring (1);
            else if (path.StartsWith ("~"))
                path = path.Replace ("~", AppDomain.CurrentDomain.BaseDirectory);
            else if (path.StartsWith ("..\\"))
                path = Path.Combine (RootDirectory, path);
            else if (path.StartsWith (".\\"))
                path = fullPath + path.Substring (1);

            // Any other relative path is resolved against the process current directory, not
            // RootDirectory.
            return Path.GetFullPath (path);
        }

        public bool AddIncludedDirectory (AssemblyResolverDirectory directory)
        {
            if (directory != null) {
                if (!string.IsNullOrEmpty (directory.Path)) {
                    var path = GetAbsoluteDirectoryPath (directory.Path);

                    if (string.IsNullOrEmpty(path))
                        return false;

                    // Existence is checked only when the directory is added. A folder removed
                    // later makes GetFiles throw during resolution.
                    if (!Directory.Exists (path)) {
                        return false;
                    }

                    Trace ("Added included directory " + directory);
                    // The directory object is stored, not the absolute path, so the path is made
                    // absolute again on every scan.
                    IncludedDirectories.Add (directory);
                    return true;
                }
            }
            return false;
        }


        protected void Trace (string message, Exception ex = null)
        {
        }
    }
}
