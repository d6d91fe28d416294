using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Security.Policy;

namespace Ixviro.Bootstrap
{
    /// <summary>
    /// A helper to run WPF assemblies
    /// </summary>
    public class WpfRunner : MarshalByRefObject
    {
        /// <summary>
        /// Gets the current assembly resolver in use.
        /// </summary>
        public static AssemblyResolverBase CurrentAssemblyResolver { get; private set; }

        /// <summary>
        /// Runs the application in the specified application path in another AppDomain.
        /// </summary>
        /// <param name="applicationPath">The path to the WPF assembly</param>
        /// <param name="applicationArgs">The arguments that will be sent to application entry point when it's started</param>
        /// <param name="resolver">An <see cref="AssemblyResolverBase"/> implementation that is used to 
        /// choose the assembly when there's more than one candidate.</param>
        /// <returns>The created AppDomain</returns>
        public static AppDomain RunInOtherDomain(
            String applicationPath, 
            String[] applicationArgs = null,
            AssemblyResolverBase resolver = null)
        {
            Hack();

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // The new domain gets a copy of this domain's evidence, so it runs under the same
            // security evidence as the launcher.
            var evidence = new Evidence(currentDomain.Evidence);
            var appDomainSetup = new AppDomainSetup()
                {
                    DisallowBindingRedirects = true,
                    DisallowPublisherPolicy = true,
                    DisallowCodeDownload = true,
                    LoaderOptimization = LoaderOptimization.MultiDomain
                };

            AppDomain domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), evidence, appDomainSetup);
            // The setup is changed only after the domain exists, and SetupInformation hands back a
            // copy, so this assignment does not reach the domain that was already created.
            domain.SetupInformation.DisallowApplicationBaseProbing = true;
            domain.SetThreadPrincipal(Thread.CurrentPrincipal);

            Type type = typeof(WpfRunner);
            String assemblyName = type.Assembly.FullName;
            Trace(("Type name: " + assemblyName + "," + type.FullName));
            // The runner is created inside the new domain and called through a proxy, so Run
            // executes there and not in this domain.
            WpfRunner handler = (WpfRunner)domain.CreateInstanceAndUnwrap(assemblyName, type.FullName);
            Trace(("Application path: " + applicationPath));
            // This call blocks until the application's UI thread ends, because Run joins that
            // thread.
            handler.Run(applicationPath, applicationArgs, resolver);
            
            return domain;
        }

        /// <summary>
        /// Runs the application in the specified application path.
        /// </summary>
        /// <param name="applicationPath">The path to the WPF assembly</param>
        /// <param name="applicationArgs">The arguments that will be sent to the application entry point when it's started</param>
        /// <param name="resolver">An <see cref="AssemblyResolverBase"/> implementation that is used to 
        /// choose the assembly when there's more than one candidate.</param>
        public void Run(string applicationPath, string[] applicationArgs = null, 
            AssemblyResolverBase resolver = null)
        {
            Hack();
            // The static property belongs to each domain, so when this runs in the new domain it
            // sets that domain's copy.
            CurrentAssemblyResolver = resolver;

            if (resolver != null)
            {
                resolver.Bind();
            }

            byte[] assemblyBytes = File.ReadAllBytes(applicationPath);
            Trace(String.Format("Loading assembly {0} into domain {1}", applicationPath, AppDomain.CurrentDomain.FriendlyName));
            // The assembly is loaded from bytes, so it has no file location; its dependencies are
            // then found through the bound resolver.
            Assembly assembly = AppDomain.CurrentDomain.Load(assemblyBytes);
            Application.ResourceAssembly = assembly;
            Trace("Set Application.ResourceAssembly as the loaded assembly");
            // Single throws unless exactly one exported type derives from Application.
            Type type = assembly.GetExportedTypes().Single(t => typeof(Application).IsAssignableFrom(t));
            ThreadStart threadStart = null;

            Trace("Looking for a public method named Main using reflection");
            MethodInfo entryPoint = type.GetMethod("Main", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string[]) }, null);

            if (entryPoint != null)
            {
                // The arguments array is passed as the only parameter, so Main must take a single
                // string[].
                threadStart = () => entryPoint.Invoke(null, new Object[] { applicationArgs });
            }
            else
            {
                Trace("Create a new thread without parameters");
                entryPoint = type.GetMethod("Main", BindingFlags.Static | BindingFlags.Public, null, Type.EmptyTypes, null);

                threadStart = () => entryPoint.Invoke(null, null);
            }

            Trace("Create a new thread");
            Thread thread = new Thread(threadStart);
            // WPF needs an STA thread; the apartment state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Joining keeps Run from returning until the application's Main has returned.
            thread.Join();
        }

        private static void Trace(string message)
        {
        }

        private static void Hack()
        {
        }
    }
}

internal class WithLoveFromAttribute : Attribute
{
    public WithLoveFromAttribute(string from)
    {
    }
}
