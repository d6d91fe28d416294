/*
 * Extends the non-UI operator factory with operators for Facebook, Picasa, Flickr, Twitter and
 * 500px publishing, each of which opens a workflow window. Every other operation type falls
 * through to the base factory.
 */
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Engine.Operators
{
    public class OperatorFactoryWithUI : OperatorFactoryWithoutUI
    {
        public override OperatorBase GetOperator(OperationInfo operationInfo)
        {
            // A null request yields no operator instead of an exception.
            if (operationInfo == null) return null;

            switch (operationInfo.OperationType)
            {
                case OperationTypes.FacebookPublish:
                    // The branch is chosen by OperationType alone. If the info object is not of
                    // the matching class, the as-cast gives null and the operator is built with
                    // null parameters.
                    return new FacebookPublishOperator(operationInfo as FacebookPublishOperationInfo);
                case OperationTypes.PicasaPublish:
                    return new PicasaPublishOperator(operationInfo as PicasaPublishOperationInfo);
                case OperationTypes.FlickrPublish:
                    return new FlickrPublishOperator(operationInfo as FlickrPublishOperationInfo);
                case OperationTypes.TwitterPublish:
                    return new TwitterPublishOperator(operationInfo as TwitterPublishOperationInfo);
                case OperationTypes.Web500pxPublish:
                    return new Web500pxPublishOperator(operationInfo as Web500pxPublishOperationInfo);
                default:
                    return base.GetOperator(operationInfo);
            }
        }
    }
}
