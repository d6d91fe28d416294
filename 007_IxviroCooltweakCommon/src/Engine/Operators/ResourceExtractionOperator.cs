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

    /// <summary>
    /// Extraction has no per-file step of its own: the engine skips extraction operators in its
    /// operator loop, so a direct call leaves the file as it is and reports it skipped.
    /// </summary>
    protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
    {
      return new FileProcessingResults { ExecutionState = ExecutionStates.Skipped };
    }
  }
}
