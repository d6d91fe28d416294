/*
 * Renders object data as HTML table rows by filling the base serializer's format strings and
 * appending to its output. Text is encoded, and objects that format themselves are nested in their
 * own table.
 */
using System;
using System.Web;

namespace Ixviro.Core
{
	public class HtmlObjectSerializer : ObjectSerializerBase
	{
		public override void Initialize()
		{
			#region Html Formatters

			#region Fields

			sectionStartFormat = "<table class=\"objectSerializer\">\r\n<tr><th>{0}</th><th></th></tr>";
			sectionStartInnerFormat = "<tr><th>{0}</th><th></th></tr>";
			sectionEndFormat = "</table>";
			sectionEndInnerFormat = "</table>";
			
			lineSingleFormat = "<tr><td colspan=\"2\">{0}</td></tr>";
			lineDoubleFormat = "<tr><td>{0}</td><td>{1}</td></tr>";

			titleFormat = "<tr><th colspan=\"2\">{0}</th></tr>";
			// Break lines use the same full-width header row as titles, so the two look alike in
			// the output.
			lineBreakFormat = "<tr><th colspan=\"2\">{0}</th></tr>";

			#endregion

			#endregion
		}

		public override void AddObjectDataLine(string objectName, object objectData)
		{
			var formattableData = objectData as IFormattable;

			if (formattableData != null)
			{
				// An object that formats itself is rendered by a fresh serializer, and that output
				// goes into the value cell unencoded because it is already HTML. The name is
				// always encoded.
				var root = new HtmlObjectSerializer();
				formattableData.FormatObject(root);

				output.AppendFormat(LineDoubleFormat,
									HttpUtility.HtmlEncode(objectName),
									root.Output);
			}
			else
			{
				// Plain values are encoded from ToString, and null is written as the text null.
				output.AppendFormat(LineDoubleFormat,
									HttpUtility.HtmlEncode(objectName),
									objectData == null ? "null" : HttpUtility.HtmlEncode(objectData.ToString()));
			}
		}

		public override void AddObjectDataLine(object objectData)
		{
			var formattableData = objectData as IFormattable;

			if (formattableData != null)
			{
				var root = new HtmlObjectSerializer();
				formattableData.FormatObject(root);

				output.AppendFormat(LineSingleFormat, root.Output);
			}
			else
			{
				output.AppendFormat(LineSingleFormat,
									objectData == null ? "null" : HttpUtility.HtmlEncode(objectData.ToString()));
			}
		}

		public override void AddBreakLine(string title)
		{
			output.AppendFormat(LineBreakFormat, HttpUtility.HtmlEncode(title));
		}

		public override void AddTitleLine(string title)
		{
			output.AppendFormat(TitleFormat, HttpUtility.HtmlEncode(title));
		}

		/// <summary>
		/// The content is appended verbatim with no encoding, unlike AddFormattedContent, so the
		/// caller must supply valid HTML.
		/// </summary>
		public override void AddRawContent(string content)
		{
			output.Append(content);
		}

		public override void AddFormattedContent(string content)
		{
			output.Append(HttpUtility.HtmlEncode(content));
		}
	}
}
