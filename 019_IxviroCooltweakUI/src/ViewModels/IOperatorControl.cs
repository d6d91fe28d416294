/*
 * Exposes the view model behind an operator control.
 */
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public interface IOperatorControl
    {
        OperatorControlBaseVM ViewModel { get; }
    }
}
