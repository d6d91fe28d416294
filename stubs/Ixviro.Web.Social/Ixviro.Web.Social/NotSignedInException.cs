// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): what every
// stand-in service throws for a call that needs a signed-in account while none is.
using System;

namespace Ixviro.Web.Social.Exceptions
{
    public class NotSignedInException : UnauthorizedAccessException
    {
        public NotSignedInException(string serviceId)
            : base("Not signed in to " + serviceId + ".")
        {
        }
    }
}
