/*
 * Maps an OperationInfo to the operator for its OperationType, passing the info down-cast to the
 * matching subtype.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;


namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    public class OperatorFactoryWithoutUI : IOperatorFactory
    {
        /// <summary>
        /// Virtual so a derived factory can add or replace mappings.
        /// </summary>
        public virtual OperatorBase GetOperator(OperationInfo operationInfo)
        {
            // A null info and the None type both yield null rather than an operator, so callers
            // must check the result.
            if (operationInfo == null)
                return null;

            switch (operationInfo.OperationType)
            {
                case OperationTypes.Conversion:
                    // Each as cast gives null if the info's runtime type does not match its
                    // OperationType; the operator then holds null Parameters, which its
                    // ProcessFile rejects with an exception.
                    return new ConvertOperator(operationInfo as ConvertOperationInfo);

                case OperationTypes.Geometry:
                    return new GeometryOperator(operationInfo as GeometryOperationInfo);

                case OperationTypes.PixelShader:
                    return new PixelShaderOperator(operationInfo as PixelShaderOperationInfo);

                case OperationTypes.Resize:
                    return new ResizeOperator(operationInfo as ResizeOperationInfo);

                case OperationTypes.ScriptCommand:
                    return new ScriptCommandOperator(operationInfo as ScriptCommandOperationInfo);

                case OperationTypes.None:
                    return null;

                case OperationTypes.ResourceExtraction:
                    return new ResourceExtractionOperator(operationInfo as ResourceExtractionOperationInfo);

                case OperationTypes.Watermark:
                    return new WatermarkOperator(operationInfo as WatermarkOperationInfo);

                // Any other type value throws, with the type formatted into the translated
                // description.
                default:
                    throw new InvalidArgumentException(Translator.GetString("SR_INVALID_PARAMETER_TYPE"), string.Format(Translator.GetString("SR_INVALID_OPERATION_TYPE_EXC_DESC"), operationInfo.OperationType));
            }
        }
    }
}
