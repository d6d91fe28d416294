/*
 * Root service contract: titles from IWorkflowBase plus a Free operation.
 */
using System;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IServiceProvider : IWorkflowBase
    {
        void Free();
    }
}
