using System.Collections.Generic;

namespace Ixviro.Cooltweak.UI.ViewModels
{
	/// <summary>
	/// Container used for values transfer between consecutive workflow items
	/// </summary>
	public class WorkflowContext : IWorkflowContext
	{
		/// <summary>
		/// Flag indicating if current execution has restarted
		/// (first pass, second pass, etc...)
		/// </summary>
		public bool IsRestarted
		{
			get;
			set;
		}

		/// <summary>
		/// Values entered by user
		/// </summary>
		public string StartParameters
		{
			get;
			set;
		}

		/// <summary>
		/// Registered values
		/// </summary>
		public IDictionary<string, string> Values
		{
			// No setter: steps register results by mutating this dictionary, not by assigning a
			// new one.
			get 
			{
				return values;
			}
		}

		/// <summary>
		/// Created once and never replaced, so every step shares the same dictionary; callers add
		/// and read entries through Values.
		/// </summary>
		private readonly IDictionary<string, string> values = new Dictionary<string, string>();
	}
}
