/*
 * Contract for importing a licence from an XML document, with the outcome reported as a bool.
 */
using System.Xml.Linq;

namespace Ixviro.Cooltweak.UI
{
    public interface ILicencedApplication
    {
        bool ImportLicence(XDocument licence);
    }
}
