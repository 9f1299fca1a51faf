using System;
using System.IO;

namespace LandaDex
{
    /// <summary>
    /// Collects driver and program messages: each is formatted, prefixed with the date when
    /// DisplayDate is set, appended to LogfileName (none while it is empty) and raised through
    /// evMessageLoggedEvent. Callers may log from any thread.
    /// </summary>
    public class MessageLogger
    {
        public class MessageLoggedEventArgs : EventArgs
        {
            public string Msg;

            public MessageLoggedEventArgs(string aMsg)
            {
                Msg = aMsg;
            }
        }

        private readonly object m_Lock = new object();

        public event EventHandler<MessageLoggedEventArgs> evMessageLoggedEvent;

        public string LogfileName = string.Empty;

        public bool DisplayDate;

        public void Add(string aMsg)
        {
            string sLine = DisplayDate ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + aMsg : aMsg;
            lock (m_Lock)
            {
                if (!string.IsNullOrEmpty(LogfileName))
                {
                    File.AppendAllText(LogfileName, sLine + Environment.NewLine);
                }
            }
            EventHandler<MessageLoggedEventArgs> handler = evMessageLoggedEvent;
            if (handler != null)
            {
                handler(this, new MessageLoggedEventArgs(sLine));
            }
        }

        public void Add(string aFormat, params object[] aArgs)
        {
            Add(string.Format(aFormat, aArgs));
        }
    }
}
