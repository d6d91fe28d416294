#region References

using Ixviro.Cooltweak.Configuration;

#endregion

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    /// <summary>
    /// Operator Factory Interface
    /// </summary>
    public interface IOperatorFactory
    {
        /// <summary>
        /// Gets the operator.
        /// </summary>
        /// <param name="operationInfo">
        /// The operation info.
        /// </param>
        /// <returns>
        /// OperatorBase.
        /// </returns>
        OperatorBase GetOperator(OperationInfo operationInfo);
    }
}
