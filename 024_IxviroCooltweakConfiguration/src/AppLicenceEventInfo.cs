/*
 * Reads one licence event from an XML element. For schema version 1, LoadFromXmlNodeInternal fills
 * Date from the time attribute, UserId from the id attribute and UserName from the element text.
 * Any other version throws, and writing back to XML always throws.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
	public class AppLicenceEventInfo : SettingsInfo
	{
		public AppLicenceEventInfo(XElement node, int version)
			: base(node, version)
		{
		}

		#region Date

		private DateTime _date;

		public DateTime Date
		{
			get { return _date; }
			private set { _date = value; }
		}

		#endregion

		#region UserId

		private string _userId;

		public string UserId
		{
			get { return _userId; }
			private set { _userId = value; }
		}

		#endregion

		#region UserName

		private string _userName;

		public string UserName
		{
			get { return _userName; }
			private set { _userName = value; }
		}

		#endregion

		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			if (version == 1)
			{
				var dateAttr = node.Attribute(XName.Get("time"));

				// The time attribute holds a tick count parsed as a long; for example "0" gives
				// DateTime.MinValue. A missing attribute or non-numeric text throws before UserId
				// is read.
				Date = new DateTime(long.Parse(dateAttr.Value));

				var userIdAttr = node.Attribute(XName.Get("id"));

				UserId = userIdAttr.Value;

				// XElement.Value concatenates all descendant text, so the user name is the
				// element's whole text content.
				UserName = node.Value;
			}
			else
			{
				throw new InvalidArgumentException("version", string.Format("Version configuration ({0}) is not supported", version));
			}
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			throw new InvalidArgumentException("Conversion error", "Operation is not defined");
		}
	}
}
