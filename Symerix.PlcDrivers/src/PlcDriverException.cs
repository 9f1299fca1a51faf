using System;

namespace Symerix.PlcDrivers
{
  /// <summary>
  /// Raised by the drivers when the line fails (socket, stream or serial port errors). The
  /// drivers log ExceptionInfo and turn the failure into a false read.
  /// </summary>
  public class PlcDriverException : Exception
  {
    public PlcDriverException(string aMsg)
      : base(aMsg)
    {
    }

    public PlcDriverException(string aMsg, Exception aInner)
      : base(aMsg, aInner)
    {
    }

    /// <summary>
    /// The message, followed by the type of the fault it wraps, e.g. "Broken pipe (IOException)".
    /// </summary>
    public string ExceptionInfo
    {
      get
      {
        if (InnerException == null)
        {
          return Message;
        }
        return Message + " (" + InnerException.GetType().Name + ")";
      }
    }
  }
}
