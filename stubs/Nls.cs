// Replacement for the program's message library (Agilent.B1500.Nls). A message is its key: no
// table of texts stands behind it.
using System;
using System.Linq;

namespace Agilent.B1500.Nls
{
    public class NlsMessage
    {
        public NlsMessage(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>An exception carrying a message key; Message is the key and the given arguments.</summary>
    public class NlsException : Exception
    {
        protected NlsException(NlsMessage message, params object[] args)
            : base(args.Length == 0 ? message.Key : message.Key + ": " + string.Join(", ", args.Select(a => Convert.ToString(a))))
        {
            NlsMessage = message;
        }

        /// <summary>The key of a message named after the raising type, as QueryCompletion names its own.</summary>
        protected static NlsMessage KeyOf(Type type)
        {
            return new NlsMessage(type.FullName + Type.Delimiter + typeof(NlsMessage).Name);
        }

        public NlsMessage NlsMessage { get; private set; }
    }
}
