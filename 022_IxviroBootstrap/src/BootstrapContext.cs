using System;

namespace Ixviro.Bootstrap
{
    /// <summary>
    /// Tells the running program whether it was started through the bootstrapper
    /// (<see cref="WpfRunner.Run"/>) rather than directly.
    /// </summary>
    public static class BootstrapContext
    {
        /// <summary>
        /// Gets whether the current domain's application was started by <see cref="WpfRunner"/>.
        /// </summary>
        public static Boolean IsBootstraped { get; internal set; }
    }
}
