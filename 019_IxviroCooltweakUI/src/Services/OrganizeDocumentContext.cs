/*
 * Holds the limits, a user message and the format list for organizing documents; the constructor
 * starts all four limits at their type's largest value, so a limit left unset is effectively
 * unbounded.
 */
using Ixviro.Core.Enums;
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.UI.Services
{
	public class OrganizeDocumentContext
	{
		public OrganizeDocumentContext()
		{
			MaxSelectableDocuments = Int32.MaxValue;
			MaxEnabledByteSize = Int64.MaxValue;
			MaxFileWeight = Int64.MaxValue;
			MaxFilePixelSize = Int32.MaxValue;			
		}

		public Int32 MaxSelectableDocuments { get; set; }

		public Int64 MaxEnabledByteSize { get; set; }

		public Int64 MaxFileWeight { get; set; }

		public Int32 MaxFilePixelSize { get; set; }

		public String UserMessage { get; set; }

		public IList<FileFormats> SupportedFormats
		{
			get { return supportedFormats; }
		}
		/// <summary>
		/// Readonly and created once, so callers add formats through the getter's list.
		/// </summary>
		private readonly IList<FileFormats> supportedFormats = new List<FileFormats>();
	}
}
