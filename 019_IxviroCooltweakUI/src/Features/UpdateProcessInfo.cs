/*
 * Plain holder of three settable boolean flags for an update process, with no behavior of its own.
 */
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Features
{
    public class UpdateProcessInfo
    {
        public bool IsEnabled { get; set; }
        public bool IsUIRequired { get; set; }
        public bool IsMandatory { get; set; }
    }
}
