/*
 * Abstract UserControl base whose ViewModel property reads and writes DataContext as an
 * OperatorBaseVM, yielding null otherwise.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    using System.Windows;
    using System.Windows.Controls;

    public abstract class OperatorBase : UserControl
    {
        public OperatorBaseVM ViewModel { get { return DataContext as OperatorBaseVM; } set { DataContext = value; } }
        protected OperatorBase()
        {

        }
    }
}
