/*
 * Declares one contract for supplying a list of OperatorBaseVM instances.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Features;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
	public interface IOperatorVMList
	{
		IList<OperatorBaseVM> GetOperatorList();
	}
}
