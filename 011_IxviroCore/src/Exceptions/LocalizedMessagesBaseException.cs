/*
 * Exception that carries a list of localized messages alongside the code and message it passes to
 * BaseException. Both constructors send their input through the LocalizedMessages setter, which
 * copies it into one private list.
 */
using System.Collections.Generic;

namespace Ixviro.Core.Exceptions
{
    public class LocalizedMessagesBaseException : BaseException
    {
        public IList<string> LocalizedMessages
        {
            get
            {
                return localizedMessages;
            }
            set
            {
                // Assigning replaces the list's contents, not the list itself. A null value leaves
                // it empty, and because the source is copied, later edits to it are not seen.
                localizedMessages.Clear();
                if (value != null)
                {
                    foreach (string localizedMessage in value)
                        localizedMessages.Add(localizedMessage);
                }
            }
        }

        private readonly IList<string> localizedMessages = new List<string>();

        public LocalizedMessagesBaseException(string code, string message, string localizedMessage)
            : base(code, message)
        {
            LocalizedMessages = new List<string> { localizedMessage };
        }

        public LocalizedMessagesBaseException(string code, string message, IList<string> localizedMessages)
            : base(code, message)
        {
            this.LocalizedMessages = localizedMessages;
        }
    }
}
