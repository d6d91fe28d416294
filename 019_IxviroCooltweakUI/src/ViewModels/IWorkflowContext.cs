/*
 * Shared workflow state: a restart flag, start parameters and a string key/value store.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public interface IWorkflowContext
    {
        bool IsRestarted { get; set; }
        string StartParameters { get; set; }
        IDictionary<string, string> Values { get; }
    }
}
