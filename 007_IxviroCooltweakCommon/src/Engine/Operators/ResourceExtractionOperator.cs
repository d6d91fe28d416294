namespace Ixviro.Cooltweak.Common.Engine.Operators
{
  using Ixviro.Cooltweak.Configuration;

  public class ResourceExtractionOperator : OperatorBase
  {
    public new ResourceExtractionOperationInfo Parameters
    {
      get
      {
        // The "as" cast yields null rather than throwing when the base parameters are some other
        // operation type.
        return base.Parameters as ResourceExtractionOperationInfo;
      }
    }

    public ResourceExtractionOperator(ResourceExtractionOperationInfo operationInfo)
      : base(operationInfo)
    {
    }
  }
}
