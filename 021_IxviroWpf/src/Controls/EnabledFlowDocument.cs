using System.Windows.Documents;

namespace Ixviro.Wpf.Controls
{
    /// <summary>
    ///     This custom class solves problem with text changing 
    ///     color when the control is made "read-only".
    /// </summary>
    public class EnabledFlowDocument : FlowDocument
    {
        /// <summary>
        /// Always reporting enabled keeps the text out of disabled colours when its host goes
        /// read-only.
        /// </summary>
        protected override bool IsEnabledCore
        {
            get
            {
                return true;
            }
        }
    }
}
