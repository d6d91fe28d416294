/*
 * Reads one licence event from an XML element in format version 1. The element's own name gives
 * the event kind, its Date and UserId attributes say when and for whom, and its text content gives
 * the user name. Any other version is rejected with InvalidArgumentException.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Xml.Linq;
    using Core.Exceptions;

    [Serializable]
    public class AppLicenceEventXmlObject : BaseXmlObject
    {
        public EventTypes EventType { get; set; }
        public DateTime Date { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }

        public AppLicenceEventXmlObject(XElement node, int version)
            : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            if (version == 1)
            {
                // The match ignores case, so elements named purchase or PURCHASE both yield
                // Purchase. A name that is not an EventTypes member makes Enum.Parse throw.
                EventType = (EventTypes)Enum.Parse(typeof(EventTypes), node.Name.LocalName, true);
                XAttribute date = node.Attribute(XName.Get("Date"));
                // Date must be present and holds a tick count rather than a formatted date, so "0"
                // becomes DateTime.MinValue.
                Date = new DateTime(long.Parse(date.Value));
                XAttribute userId = node.Attribute(XName.Get("UserId"));
                UserId = long.Parse(userId.Value);
                // Value joins all text inside the element, including text in any child elements.
                UserName = node.Value;
                return;
            }

            throw new InvalidArgumentException("version", string.Format("Version:{0} is not available.", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            throw new NotImplementedException();
        }

        public enum EventTypes
        {
            Purchase,
            Generation
        }
    }
}
