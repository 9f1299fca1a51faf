/*
 * Exception for tag errors whose message always starts with the prefix; given detail text, it
 * reads "Tag error.  - " plus that text and keeps any inner exception.
 */
using System;

namespace Symerix.Tagdatabase
{
    public class TagElementException : Exception
    {
        private const string messagePrefix = "Tag error. ";

        public TagElementException() : base(messagePrefix) { }
        public TagElementException(string auxMessage)
            : base(String.Format("{0} - {1}", messagePrefix, auxMessage)) { }
        public TagElementException(string auxMessage, System.Exception inner)
            : base(String.Format("{0} - {1}", messagePrefix, auxMessage), inner) { }
    }

}
