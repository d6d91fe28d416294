namespace Ixviro.Cooltweak.Engine
{
    /// <summary>
    /// The workflow status the engine writes into its stats report
    /// (<c>StatsWorkflowRequestDataV3.WorkflowStatus</c>). 0 is the report's unset value and 1 the
    /// value a forced quit writes (InteractiveWorkflowVM.ForceQuit), so a failure takes the next one.
    /// </summary>
    internal enum WorkflowStates
    {
        Failed = 2
    }
}
