/*
 * Builds the display data for one command operation. The icon path comes from the lower-cased
 * operation type; for example, a type whose text is "Move" gives
 * "/Resources/operation_move_16.png". Title is the translated type name. Description is not set
 * here.
 */
using System;
using System.Text;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public class OperatorData
    {
        public string IconPath { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public OperatorData(OperationInfo operation)
        {
            IconPath = string.Format("/Resources/operation_{0}_16.png", operation.OperationType.ToString().ToLowerInvariant());
            Title = Translator.GetString(string.Format("{0}", operation.OperationType));
        }
    }
}
