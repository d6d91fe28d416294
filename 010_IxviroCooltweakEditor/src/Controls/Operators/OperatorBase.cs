/*
 * Supplies the base for operator user controls, which reach their view model through DataContext,
 * and an operator view model with no parameters: it hides the parameters mode, loads only what the
 * base loads, and ignores validation.
 */
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
  #region OperatorBase
  public abstract class OperatorBase : UserControl
  {
    public OperatorBaseVM ViewModel
    {
      get { return DataContext as OperatorBaseVM; }
      set { DataContext = value; }
    }
  }
  #endregion

  #region EmptyOperatorVM
  public class EmptyOperatorVM : OperatorBaseVM
  {
    public override bool IsParametersModeVisible
    {
      get { return false; }
    }

    public EmptyOperatorVM(OperationInfo operation)
      : base(operation)
    {
    }

    protected override void Load(OperationInfo operation)
    {
      base.Load(operation);      
    }

    protected override void OnValidationDone(OperatorValidationStatus status)
    {      
    }

    protected override void LoadInternal()
    {      
    }

    protected override OperationInfo GetOperationInternal(OperationInfo operation)
    {
      // Reading the operation back from this view model always yields null.
      return null;
    }
  }
  #endregion
}
