#region NS

using Ixviro.Wpf.ViewModels;
using System.ComponentModel;

#endregion

namespace Ixviro.Cooltweak.UI.ViewModels
{
	/// <summary>
	/// Operator control VM abstraction
	/// </summary>
	public abstract class OperatorControlBaseVM : BaseLocalizedVM, INotifyPropertyChanged
	{
		/// <summary>
		/// Flag indicating if the data entered in this operator control
		/// can be considered valid and thus form can proceed
		/// </summary>
		public abstract bool IsValid
		{
			// Read-only on the base; each control decides validity from its own input, and the
			// form proceeds only while it is true.
			get;
		}
	}
}
