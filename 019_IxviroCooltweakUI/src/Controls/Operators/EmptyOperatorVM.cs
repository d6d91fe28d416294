/*
 * A view model for an operator that has no settings to edit. It hides the parameters mode and adds
 * nothing to loading, internal loading or validation handling. It builds no operation and returns
 * null.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Messaging;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class EmptyOperatorVM : OperatorBaseVM
    {
        public override bool IsParametersModeVisible
        {
            get
            {
                return false;
            }
        }

        public EmptyOperatorVM(OperationInfo operation)
            : base(operation)
        { }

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
            // Returns null whatever operation is passed in, so anything that reads this result
            // gets no operation from this view model.
            return null;
        }
    }
}
