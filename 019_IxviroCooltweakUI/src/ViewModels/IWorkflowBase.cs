/*
 * Supplies the display title and the window title.
 */
namespace Ixviro.Cooltweak.UI.ViewModels
{
    public interface IWorkflowBase
    {
        string Title { get; }
        string WindowTitle { get; }
    }
}
