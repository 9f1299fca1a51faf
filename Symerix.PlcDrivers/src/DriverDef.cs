using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using LandaDex;

namespace Symerix.PlcDrivers
{
  public class DriverDef : IDisposable
  {
    /// <summary>
    /// These are the byte values of the standard ASCII control codes.
    /// </summary>
    public enum ASCII: byte 
    {
      SOH = 1,
      STX = 2,
      ETX = 3,
      EOT = 4,
      ENQ = 5,
      ACK = 6,
      BEL = 7,
      BS = 8,
      HT = 9,
      LF = 10,
      VT = 11,
      FF = 12,
      CR = 13,
      SO =14,
      SI =15,
      DLE=16,
      DC1=17,
      DC2=18,
      DC3=19,
      DC4=20,
      NAK=21,
      SYN=22,
      ETB=23,
      CAN=24,
      EM =25,
      SUB=26,
      ESC=27,
      FS =28,
      GS =29,
      RS =30,
      US =31
    };

    public enum LineMode
    {
      None,
      Serial,
      Tcp
    };

    /// <summary>
    /// The values 1, 0x20 and 0x40 are separate bits.
    /// </summary>
    public enum DumpFlags
    {
      None = 0,
      ErrorLogging = 1,
      DumpAscii = 0x0020,
      DumpBinary = 0x0040
    }

    bool IsDisposed;              // To detect redundant calls;
    /// <summary>
    /// CalcMonitorReads needs more than this number of timed reads before it recalculates.
    /// </summary>
    const int TimingCounter = 10; // Number of telegram timing, for auto timeout

    private SerialTiming MonitorTimeout = new SerialTiming();

    public DriverSetting Settings;
    public MessageLogger Logger;
    internal DriverManager.eDriverNames ActiveDriver;
    public ReopenPortInfo ReopenInfo;

    protected int RXsize;         // Receive buffersize
    protected int TXsize;         // Transmit buffersize

    protected int RXlen;          // Number of receive bytes in buffer
    protected int TXlen;          // Number of transmit bytes in buffer

    protected byte[] RXbuf;       // Receive buffer
    protected byte[] TXbuf;       // Transmit buffer

    protected int bytesExpected;  // Number of bytes expected
    protected bool doExamineRXbuf;// Look for data in RXbuffer
    protected bool mEmulatedPort=false; // True if emulated physical Serial port
    protected SerialPort serial;  // COM port
    protected TcpClient tcp;      // TCP socket
    protected NetworkStream netStream; // TCP network stream
    private LineMode LastMode;
    private bool m_IsOnline;

    protected int OriginalTimeout;
    public int OneCharSerialTimeout;
    private bool m_AdjustTimeout = false;

    #region Construction / Destruction 
    public DriverDef()
    {
      RXsize = 1024;
      TXsize = 1024;
      LastMode = DriverDef.LineMode.None;
      ReopenInfo = new ReopenPortInfo();
      Logger = new MessageLogger();
      Settings = new SimulatorSettings();

      RXbuf = new byte[RXsize];
      TXbuf = new byte[TXsize];

      tcp = null;
      netStream = null;
      serial = null;
      // A false value does not touch MonitorTimeout; the setter only acts when switching on.
      AdjustTimeout = false;
    }

    /// <summary>
    /// Clean up unmanaged resources, if some have been created.
    /// </summary>
    ~DriverDef()
    {
      Dispose(false);
    }

    /// <summary>
    /// Overloaded Dispose method, called implicit and explicit
    /// </summary>
    /// <param name="aDoDispose">If true, user initiated dipose, else Garbage Collector</param>
    protected virtual void Dispose(bool aDoDispose)
    {
      if (!IsDisposed)
      {
        // An open link is closed through ClosePort before the references are dropped; the
        // finalizer path changes nothing.
        if (aDoDispose)
        {
          if (IsPortOpen)
          {
            ClosePort();
          }
          tcp = null;
          netStream = null; 
          serial = null;
          IsDisposed = true;
        }
      }
    }
    /// <summary>
    /// Explicit Dispose request
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    public bool AdjustTimeout
    {
      get { return m_AdjustTimeout; }
      set 
      { 
        // Calc timing for last active data sending / reading before switching it off
        if (value) 
        {
          MonitorTimeout.Stop();
          MonitorTimeout.ClearHistory();
        }
        m_AdjustTimeout = value; 
      }
    }
    /// <summary>
    /// Check if serial port or TCP socket is open for communication  
    /// </summary>
    public virtual bool IsPortOpen
    {
      // Serial wins over TCP, and mEmulatedPort counts only when neither object exists. Each
      // OpenPort nulls the other link, so at most one is normally set.
      get 
      { 
        bool result = mEmulatedPort;
        if (tcp != null)
        {
          result = tcp.Client.Connected;
        }
        if (serial != null)
        {
          result = serial.IsOpen;
        }
        return result; 
      }
    }

    public virtual bool IsOnline
    {
      get { return m_IsOnline; }
      set { m_IsOnline=value ; }
    }
    /// <summary>
    /// Setup a serial and a tcp port after parameters given in the settings class
    /// </summary>
    /// <param name="aMode">DriverDef.LineMode</param>
    public virtual void SetupPort(LineMode aMode)
    {
      // Setup Serialport with properties
      if (serial!=null && aMode==LineMode.Serial )
      {
        serial.DataBits = Settings.Serial.DataBits;
        serial.BaudRate = Settings.Serial.BaudRate;
        serial.Parity = Settings.Serial.PortParity;
        serial.StopBits = Settings.Serial.PortStopBits;
        serial.Handshake = Settings.Serial.PortHandShake ;    // Must be first line handshake..
        serial.DiscardNull = Settings.Serial.DiscardNull;
        serial.ReceivedBytesThreshold = Settings.Serial.ReceivedBytesThreshold;
        // This overwrites any value found by timeout adjustment.
        this.OneCharSerialTimeout = Settings.Serial.OneCharSerialTimeout;
      }
      // Setup TCP 
      if (tcp!=null && aMode==LineMode.Tcp)
      {
        // For TCP only the per-character timeout is taken from the settings.
        this.OneCharSerialTimeout = Settings.TCP.OneCharSerialTimeout;
      }
    }
    /// <summary>
    /// Clear the receive buffer
    /// </summary>
    public void ClearRXbuf()
    {
      Array.Clear(RXbuf,0,RXbuf.Length);
    }
    public void ClearTXbuf()
    {
      Array.Clear(TXbuf,0,TXbuf.Length); 
    }
    /// <summary>
    /// Close serial port or tcp socket and try to reopen it.
    /// Serial port: Open with same protocol and free parameters
    /// </summary>
    public bool ReopenPort()
    {
      // This stays false when neither link object exists; nothing is then closed or opened.
      bool result=false;
      //  ------------------------------------------------  RS232 . COM port
      if (serial != null && serial.PortName != null)
      {
        // Try close first
        if (serial.IsOpen)
        {
          Logger.Add("Try close {0}",ReopenInfo.SerialPortStr);
          result = this.ClosePort();
          // Because ClosePort always reports false for a serial port, this logs "Close failed" and
          // skips the 600 ms pause here. The 500 ms pause inside ClosePort still applies.
          if (result)
          {
            Logger.Add("Close succeded...");
            DelayUtil.DoDelay(600);
          }
          else 
          {
            Logger.Add("Close failed...");
          }
        }
        // New try re-open let caller know it happens
        Logger.Add("Try reopen {0}", ReopenInfo.SerialPortStr);
        // This reopens with the device name saved by the last successful serial open.
        result = this.OpenPort(ReopenInfo.SerialPortStr);
        if (result)
        {
          Logger.Add("Open succeded...");
          DelayUtil.DoDelay(600);
        }
        else 
        {
          Logger.Add("Open failed...");
        }
      }
      // ----------------------------------------- Ethernet tcp IP
      else if (tcp != null)
      {
        // Try close first
        if (this.tcp.Client.Connected)
        {
          Logger.Add("Try close {0}-{1}",ReopenInfo.IPaddressStr,ReopenInfo.Port);
          result = this.ClosePort();
          if (result)
          {
            Logger.Add("Close succeded...");
            DelayUtil.DoDelay(5000); // 5 sec after close!
          }
          else {Logger.Add("Close failed...");}
        }
        // try re-open, let caller know it happens
        Logger.Add("Try reopen {0}-{1}",ReopenInfo.IPaddressStr,ReopenInfo.Port);
        result = this.OpenPort(ReopenInfo.IPaddressStr,ReopenInfo.Port);
        if (result)
        {
          Logger.Add("Open succeded...");
          DelayUtil.DoDelay(1000); // 1 sec after re-open!
        } 
        else
        {
          Logger.Add("Open failed...");
        }
      }
      return result;
    }

    /// <summary>
    /// Try to open a socket on aIpAddress and aPort
    /// </summary>
    /// <param name="aIpAddress">IP address in a string format (IPv4 only)</param>
    /// <param name="aPort">TCP portnumber</param>
    /// <returns></returns>
    public virtual bool OpenPort(string aIpAddress, int aPort)
    {
      // A null address or one under four characters throws, while parse and connect failures below
      // return false after logging.
      if (aIpAddress == null || aIpAddress.Length < 4)
      {
        throw new PlcDriverException("Missing IP address for opening socket.");
      }

      // Dropping the serial object makes every later serial/tcp null check treat the link as TCP.
      serial = null;    // Void serial object. Indicate tcp communication
      /* Clear ReopenInputObject */
      ReopenInfo.Reset();
      ReopenInfo.Enable = false;     //Reopen off
      Logger.Add("Open {0}:{1}", aIpAddress, aPort);
      IPAddress IP;
      try
      {
        IP = IPAddress.Parse(aIpAddress);
      }
      catch (ArgumentNullException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (FormatException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      // create a end point
      IPEndPoint remoteEp = new IPEndPoint(IP, aPort);
      tcp = new TcpClient();
      try
      {
        tcp.NoDelay = true;

        // These options are set only when FullFramework reports true; otherwise the socket keeps
        // its defaults.
        if (Win32Kernel.FullFramework())
        {
          tcp.Client.SetSocketOption(
              SocketOptionLevel.Socket,
              SocketOptionName.ExclusiveAddressUse,
              1);
        }
        // With Enabled false, Close returns at once instead of waiting for the one-second linger
        // time.
        LingerOption lingerOption = new LingerOption(true, 1);
        lingerOption.Enabled = false;
        tcp.Client.SetSocketOption(
            SocketOptionLevel.Socket,
            SocketOptionName.Linger,
            lingerOption);
        if (Win32Kernel.FullFramework())
        {
          tcp.ReceiveBufferSize = this.RXsize;
        }
        if (Win32Kernel.FullFramework())
        {
          // A timeout of 0 means no timeout. StreamReadData only calls Read when Client.Available
          // is above zero.
          tcp.ReceiveTimeout = 0;
        }
        if (Win32Kernel.FullFramework())
        {
          tcp.SendBufferSize = this.TXsize;
        }
        if (Win32Kernel.FullFramework())
        {
          tcp.SendTimeout = 0;
        }

        tcp.Connect(remoteEp);
        // ref http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.poll.aspx
        if (!tcp.Client.Poll(5 * 1000, SelectMode.SelectWrite))
        {
          Logger.Add("TCP connection timeout");
        }
        else
        {
          // create a NetworkStream object for reading
          netStream = tcp.GetStream();
        }
      }
      catch (ArgumentNullException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (SocketException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (ObjectDisposedException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (System.Security.SecurityException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      if (tcp.Client.Connected)
      {
        this.SetupPort(LineMode.Tcp);
        LastMode = LineMode.Tcp;
        ReopenInfo.IPaddressStr = aIpAddress;
        ReopenInfo.Port = aPort;
        ReopenInfo.SerialPortStr = "";
        Logger.Add("Open success...");
      }
      return tcp.Client.Connected;
    }
    /// <summary>
    /// Open serial port
    /// </summary>
    /// <param name="aDevice"></param>
    /// <returns></returns>
    public virtual bool OpenPort(string aDevice)
    {
      // A missing name throws, while open failures below return false after logging.
      if (aDevice == null || aDevice.Length < 1)
      {
        throw new PlcDriverException("Missing serialport name, for opening port.");
      }

      // This mirrors the TCP open: with tcp null, all later checks take the serial path.
      tcp = null; // Void tcp object. Indicate serial communication
	    serial = new SerialPort();
      /* Clear ReopenInputObject */
      ReopenInfo.Reset();
      ReopenInfo.Enable = false;     //Reopen off
      Logger.Add("Open {0}", aDevice);

      try
      {
        if (Settings.Serial.Win32WriteTimeout < 0)
        {
          // A negative setting means no timeout, so a Write can block until the driver accepts all
          // bytes.
          serial.WriteTimeout = SerialPort.InfiniteTimeout;
        }
        else
        {
          serial.WriteTimeout = Settings.Serial.Win32WriteTimeout;
        }
        if (Settings.Serial.Win32ReadTimeout < 0)
        {
          serial.ReadTimeout = SerialPort.InfiniteTimeout;
        }
        else
        {
          serial.ReadTimeout = Settings.Serial.Win32ReadTimeout;
        }
        serial.PortName = aDevice;
        // The encoding affects only the string and char methods of SerialPort; the byte[] reads
        // and writes here pass bytes unchanged.
        serial.Encoding = Encoding.UTF8;
			  serial.Open();
      }
      catch (ArgumentNullException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (ArgumentOutOfRangeException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (ArgumentException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (System.IO.FileNotFoundException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (System.IO.IOException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      catch (UnauthorizedAccessException e)
      {
        Logger.Add(e.Message);
        return false;
      }
      try
      {
        if (serial.IsOpen)
        {
          // Anything buffered before the port was configured is dropped, so the first reply is not
          // mixed with stale bytes.
          serial.DiscardInBuffer();
          serial.DiscardOutBuffer();
         
          // Line settings are applied only after a successful Open, and the per-character timeout
          // is taken from the settings here.
          this.SetupPort(LineMode.Serial);
          LastMode = LineMode.Serial;
          ReopenInfo.IPaddressStr = "";
          ReopenInfo.SerialPortStr = aDevice;
        }
      }
      catch (System.IO.IOException e)
      {
        Logger.Add(e.Message);
        return false;
      }
		  catch (System.InvalidOperationException e)
      {
        Logger.Add(e.Message);
        return false;
      }
	    return serial.IsOpen;
    }
    /// <summary>
    /// Close serial port or tcp
    /// </summary>
    /// <returns>true if it succeded</returns>
    public virtual bool ClosePort()
    {
      bool result=false;
      this.ReopenInfo.Reset(); // Tcp and serial communication
      //  ------------------------------------------------ Serial
      if (this.serial != null)
      {
        try
        {
          if (serial.IsOpen)
          {
            Logger.Add("Closing {0}",serial.PortName);
            serial.Close();
          }
          result = (serial.IsOpen ? false : true);
        }
        catch (ArgumentNullException e)
        {
          Logger.Add(e.Message);
        }
        catch (ArgumentException e)
        {
          Logger.Add(e.Message);
        }
        catch (System.InvalidOperationException e)
        {
          Logger.Add(e.Message);
        }
		    catch (System.IO.IOException e)
        {
          Logger.Add(e.Message);
        }
        finally
        {
          // This runs even when Close throws. The port object is always dropped after a 500 ms
          // pause, so a reopen creates a new SerialPort.
          DelayUtil.DoDelay(500);
          this.serial = null;
          result = false;     // ClosePort never returns true on Serial
        }
      }
      //--------------------------------------------------- Tcp
      if (this.tcp != null)
      {
        // If the socket is already disconnected, the streams are not closed, but the references
        // are still dropped and true is returned.
        if (this.tcp.Client.Connected)
        {
          try
          {
            string ipstring = IPAddress.Parse(((IPEndPoint)this.tcp.Client.RemoteEndPoint).Address.ToString()) + ":" +
                     ((IPEndPoint)this.tcp.Client.RemoteEndPoint).Port.ToString();
            Logger.Add("Closing {0}",ipstring);
            this.netStream.Close();
            this.tcp.Close();
          }
          catch (ObjectDisposedException e)
          {
            Logger.Add(e.Message);
          }
          catch (SocketException e)
          {
            Logger.Add(e.Message);
          }
          catch (System.IO.IOException e)
          {
            Logger.Add(e.Message);
          }
        }
        DelayUtil.DoDelay(500); // open close IP address then need time...
        result = true;        // ClosePort never returns failure on Tcp
        this.tcp = null;
        this.netStream = null;
      }
      return result;
    }


    /// <summary>
    /// Init PlcData Structure for PLC communication
    /// Should be overridden by the protocol drivers.
    /// Otherwise it only creates a plcdata , that is recognized by all drivers
    /// </summary>
    /// <param name="aInitData">Init PLC data</param>
    protected virtual void CreateInitPlcData(ref PlcStruc aInitData)
    {
      // Only the register count of the passed structure is kept; the command and the second
      // argument are fixed.
      aInitData = new PlcStruc(PlcCmds.READ_PLC_MEM,1,aInitData.antalRegisters);
    }

    /// <summary>
    /// Init Plc after open action 
    /// You have to overwrite CreateInitPlcData! for PLC defdendant communication
    /// </summary>
    /// <returns></returns>
    public virtual bool InitPlcCommunication()
    {
      bool result=false;
      int savedTimeout = this.OneCharSerialTimeout;
      int delayms;
      // The init reads run with twice the configured per-character timeout.
      this.OneCharSerialTimeout = this.OneCharSerialTimeout * 2;
      if (tcp == null)
      {
        Logger.Add("Init PLC on {0}", serial.PortName);
      }
      else
      {
        Logger.Add("Init PLC on IP {0}:{1}", Settings.TCP.IPaddress, Settings.TCP.TCPport);
      }
      if (Win32Kernel.FullFramework())
      {
        delayms = 250;
      }
      else
      {
        delayms = 150;
      }

      DelayUtil.DoDelay(delayms);
      if (IsPortOpen)
      {
        // init plc with a read of 1 memory  
        PlcStruc initData = new PlcStruc(PlcCmds.READ_PLC_MEM,1,1);
        CreateInitPlcData(ref initData);
        result = ReadData(initData);   // plc read with try/catch
        if (!result)
        {
          // There is one retry after the same pause before the link is reported offline.
          DelayUtil.DoDelay(delayms);
          result = ReadData(initData);   // plc read with try/catch
        }

        // The timeout is restored before AdjustTimeout is set. Switching AdjustTimeout on clears
        // the timing history, so the init reads made with the doubled timeout never count toward
        // adjustment.
        this.OneCharSerialTimeout = savedTimeout;
        if (tcp == null)
        {
          this.AdjustTimeout = (this.Settings.Serial.AutoAdjustTimeout);
        }
        else
        {
          this.AdjustTimeout = (this.Settings.TCP.AutoAdjustTimeout);
        }
      }
      else
      {
        this.OneCharSerialTimeout = savedTimeout;
      }
      IsOnline = result;
      Logger.Add("Init PLC communication {0}...", result ? "Succes" : "Failed");
      return result;
    }
    /// <summary>
    ///  Overridden by the protocol drivers
    ///  Some drivers may try to put the telegram master to idle state
    /// </summary>
    /// <returns></returns>
    public virtual bool ClosePlcCommunication()
    {
      // This sets the field directly, so an override of IsOnline is not called here.
      m_IsOnline = false;
      return true;
    }

    /// <summary>
    /// Automatic character timeout adjustment.
    /// Reads the PLC repeatedly with the configured start timeout. On each failed
    /// read the timeout is doubled (up to 600 msec) and the timing history is reset.
    /// Successful reads are timed by MonitorTimeout; after enough good reads the
    /// OneCharSerialTimeout is recalculated from the measured timing.
    /// Reopening is disabled while adjusting.
    /// </summary>
    public bool AutoAdjustTimeout(int aNumberOfRegistersToRead)
    {
      bool result = false;
      int errors = 0;
      // Reopen stays off for the whole adjustment, and the saved value is put back before
      // returning.
      bool saveReopenEnable = ReopenInfo.Enable;
      // Disable reopen during adjustment
      ReopenInfo.Enable = false;   
      PlcStruc initData = new PlcStruc(PlcCmds.READ_PLC_MEM, 1, aNumberOfRegistersToRead);
      CreateInitPlcData(ref initData);
      // If neither link object exists, OriginalTimeout keeps whatever value it had before.
      if(tcp!=null)
      {
        OriginalTimeout = Settings.TCP.OneCharSerialTimeout;
      }
      if(serial!=null)
      {
        OriginalTimeout = Settings.Serial.OneCharSerialTimeout;
      }
      // Start timing
      this.AdjustTimeout = true;
      this.OneCharSerialTimeout = OriginalTimeout;
      Logger.Add("Adjusting timeout....Start={0} msec", OneCharSerialTimeout);
      // This makes fourteen reads, each after a 500 ms pause, so adjustment takes at least 7
      // seconds. The returned result is that of the last read only.
      for (int i = 0; i < TimingCounter + 4 ; i++) // Plus some for 'Very difficult' comdrivers
      {
        DelayUtil.DoDelay(500);
        result = this.ReadData(initData);
        // ----------------------- answer waittime time out!! increment timeout
        if (!result)
        {
          Logger.Add("Timeout at {0} msec",OneCharSerialTimeout);
          // A failed read throws away the timing collected so far, so CalcMonitorReads only sees
          // an unbroken run of good reads at the current timeout.
          this.MonitorTimeout.Reset();
          // Doubling stops only once the value reaches 600, so the final value can pass 600.
          // Starting at 50 it goes 100, 200, 400, 800. A value of 0 never grows.
          if (OneCharSerialTimeout < 600)
          {
            OneCharSerialTimeout *= 2;
          }
          errors++;
        }
      }
      if (errors > 0)
      {
        // A 4 ms margin is added only when some read timed out at a smaller value.
        OneCharSerialTimeout += 4;
      }
      ReopenInfo.Enable = saveReopenEnable;
      ReopenInfo.Reset();
      return result; 
    }


    /// <summary>
    /// Examine RXbuf for exception in case of read timeout
    /// Protocol specific, may be overridden by the drivers
    /// </summary>
    /// <param name="aBytesExpected"></param>
    /// <returns></returns>
    protected virtual bool ExamineRXbuf(int aBytesExpected)
    {
      return false;   // No good data examination
    }

    /// <summary>
    /// Check number of bytes in serial port or tcp socket
    /// </summary>
    protected int BytesAvailable
    {
      get
      {
        try
        {
          // Serial takes precedence. A result of -1 means asking the port failed, which is
          // different from 0 bytes.
          if (serial != null && serial.IsOpen){return serial.BytesToRead;}
          else if (tcp != null && tcp.Client.Connected){return tcp.Client.Available;}
          return 0;
        }
        catch(IOException e)
        {
          Logger.Add(e.Message);
          return -1;
        }
        catch(SocketException e)
        {
          Logger.Add("{0}. Errorcode={1}",e.Message,e.ErrorCode.ToString());
          return -1;
        }
        catch(ObjectDisposedException e)
        {
          Logger.Add(e.Message);
          return -1;
        }
        catch(InvalidOperationException e)
        {
          Logger.Add(e.Message);
          return -1;
        }
      }
    }


    /// <summary>
    /// Empty receive buffer of serial port or socket
    /// </summary>
    protected void ClearIoBufferRaw()
    {
      int count;

      // A result of -1 from BytesAvailable means a read error, and it skips the flush just as 0
      // does.
      count = BytesAvailable;
      if (count > 0)
      {
        if (serial != null && count > 0)
        {
          this.Logger.Add("Clearing receive buffer={0}",count); // Dirty buffer ClearIoBufferRaw
          // This reads the counted bytes into RXbuf, at most one buffer at a time; ReadData clears
          // RXbuf afterwards.
          while (count > 0)
          {
            count -= serial.Read(RXbuf, 0, Math.Min(count, RXbuf.Length));
          }
        }
        if (tcp != null && count >0)
        {
          this.Logger.Add("Clearing receive buffer={0}",count); // Dirty buffer ClearIoBufferRaw
          // The TCP flush reads up to bytesExpected and can wait OneCharSerialTimeout *
          // bytesExpected ms for it. It is also timed when AdjustTimeout is on.
          StreamReadData(RXbuf,0,this.bytesExpected);
        }
      }
    }

    /// <summary>
    /// Real timeout calculation
    /// Calculate next serial port timeout, after accumulation of MonitorTimeout.Counter
    /// </summary>
    /// <param name="aBytesRecieved"></param>
    private void CalcMonitorReads(int aBytesRecieved)
    {

      // This needs more than TimingCounter timed reads, so the timeout is recalculated on the 11th
      // good read at the earliest. AdjustTimeout is then switched off, so no later reads are timed
      // until it is turned on again.
      if (MonitorTimeout.Counter > TimingCounter) // after x correct good
      {
        OneCharSerialTimeout = MonitorTimeout.CalcTimeout(aBytesRecieved);
        AdjustTimeout = false;
        Logger.Add("OneCharSerialTimeout adjusted to {0} msec", OneCharSerialTimeout);
      } 
    }

    #region Serial/Tcp CHARACTER WORK TIMEOUTS OHTER ISSUES

    /// <summary>
    /// Direct serial read: a single SerialPort.Read call, bounded only by the
    /// port's own ReadTimeout. A read timeout is logged and returns the bytes read so far.
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="aOffset"></param>
    /// <param name="aLen"></param>
    /// <returns></returns>
    private int SerialReadDirectDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {
      int totRead = 0;
      try
      {

        // SerialPort.Read returns as soon as any bytes are available, so this can return fewer
        // than aLen. With nothing arriving it waits up to the port's ReadTimeout and then returns
        // 0.
        totRead = this.serial.Read(aBuffer, aOffset, aLen);

      }
      catch (ArgumentNullException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (InvalidOperationException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentOutOfRangeException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (TimeoutException e)
      {
        MonitorTimeout.Cancel();
        Logger.Add(e.Message);
      }
      finally
      {
        MonitorTimeout.Cancel();
      }
      return totRead;
    }
    /// <summary>
    /// Serial read reads the PLC response. 
    /// Reading stops when aLen bytes are received or when no byte has arrived
    /// for OneCharSerialTimeout * aLen milliseconds
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="aOffset"></param>
    /// <param name="aLen"></param>
    /// <returns></returns>
    private int SerialReadDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {
      int totRead = 0;
      int tNow = 0;
      int delta = 0;
      int bytesAvailable = 0;

      // If timing of monitored port is desired, start timer
      if (AdjustTimeout)
      {
        MonitorTimeout.Start();
      }

      int timeRead = Environment.TickCount;
      try
      {
        // The clock restarts at every received chunk, so this limits the silence between chunks,
        // not the whole read. With OneCharSerialTimeout 10 and aLen 20, the read gives up after
        // 200 ms without a new byte, however long the reply has been trickling in.
        while (delta <= OneCharSerialTimeout * aLen)
        {
          bytesAvailable = serial.BytesToRead;
          // Read a little bit and the time it occured (used to measure timeouts elapsed when empty read)
          if (bytesAvailable > 0)
          {
            // Everything waiting is read, so totRead can end above aLen when more bytes than
            // requested have arrived.
            totRead += this.serial.Read(aBuffer, aOffset + totRead, bytesAvailable);
            timeRead = Environment.TickCount;
          }
          // This might be a PLC double reply. Swap compare to <= 
          // if multiple reply remain in input buffer
          if (totRead >= aLen)
          {
            if (AdjustTimeout)
            {
              MonitorTimeout.Stop();
              CalcMonitorReads(aLen);
            }
            return totRead;
          }
          /* Examine empty input buffer. quit if long time <= no answer */
          tNow = Environment.TickCount;
          delta = DelayUtil.GetTickCountDiff(timeRead, tNow);
        }
      }
      catch (ArgumentNullException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (InvalidOperationException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentOutOfRangeException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (TimeoutException e)
      {
        // if this occurs, you have probably made the wrong port selection
        // in your system - e.g. pick COM1 instead of COM2
        MonitorTimeout.Cancel();
        Logger.Add(e.Message);
      }
      finally
      {
        // This runs on every exit, including after the Stop on a complete read.
        MonitorTimeout.Cancel();
      }
      return totRead;
    }
    /// <summary>
    /// Tcp read reads the PLC response. 
    /// Reading stops when aLen bytes are received or when no byte has arrived
    /// for OneCharSerialTimeout * aLen milliseconds
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="aOffset"></param>
    /// <param name="aLen"></param>
    /// <returns></returns>
    private int StreamReadData(byte[] aBuffer, int aOffset, int aLen)
    {
      int totRead = 0;
      int tNow = 0;
      int delta = 0;
      int bytesAvailable = 0;
      // If monitor timeout(Count bytes) activated
      if (AdjustTimeout)
      {
        MonitorTimeout.Start();
      }
      // When this read takes place
      int timeRead = Environment.TickCount;
      try
      {
        // This is the same silence rule as the serial read, but with < instead of <=, so the TCP
        // read stops exactly when OneCharSerialTimeout * aLen ms have passed without data.
        while (delta < OneCharSerialTimeout * aLen)
        {
          if (tcp.Client.Available>0)
          {
            bytesAvailable = tcp.Client.Available;
            if (totRead > aBuffer.Length) break;
            totRead += this.netStream.Read(aBuffer, aOffset + totRead,bytesAvailable);
            timeRead = Environment.TickCount;
          }
          if (totRead >= aLen)
          {
            if (AdjustTimeout)
            {
              MonitorTimeout.Stop();
              // This is fed the byte count actually received, which can exceed aLen; the serial
              // read feeds aLen instead.
              CalcMonitorReads(totRead);
            }
            return totRead;
          }
          /* Examine empty input buffer. quit if long time <= no answer */
          tNow = Environment.TickCount;
          delta = DelayUtil.GetTickCountDiff(timeRead, tNow);
        }
      }
      catch (SocketException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentNullException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentOutOfRangeException e)
      {
        MonitorTimeout.Reset();
        throw new PlcDriverException(e.Message,e);
      }
      catch (System.IO.IOException e)
      {
        MonitorTimeout.Reset();
        // Only I/O and disposed-stream failures raise ReopenPortCounter; argument errors are
        // rethrown without it.
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ObjectDisposedException e)
      {
        MonitorTimeout.Reset();
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      finally
      {
        MonitorTimeout.Cancel();
      }

      return totRead;
    }
    #endregion

    #region Serial/Tcp "Low Level Physical' READ, WRITE FUNCTIONS
    /// <summary>
    /// Low level read function, called by the protocol drivers
    /// Through Protocol overloaded readdata
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="aOffset"></param>
    /// <param name="aLen"></param>
    /// <returns></returns>
    protected int ReadDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {
      int totalRead=0;
      try
      {
        if (serial != null) 
        {
          totalRead = SerialReadDataRaw(aBuffer,aOffset,aLen);  
        }
        if (tcp != null) 
        {
          totalRead = StreamReadData(aBuffer,aOffset,aLen);  
        }
      }
      catch(PlcDriverException e)
      {
        Logger.Add(e.ExceptionInfo);
        throw;
      }
      // Count the good reads
      if (totalRead >= aLen)
      {
        ReopenInfo.GoodReads++;
      }
      return totalRead;
    }

    protected int ReadDirectDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {
      int totalRead = 0;
      try
      {
        if (serial != null)
        {
          totalRead = SerialReadDirectDataRaw(aBuffer, aOffset, aLen);
        }
        if (tcp != null)
        {
          totalRead = StreamReadData(aBuffer, aOffset, aLen);
        }
      }
      catch (PlcDriverException e)
      {
        Logger.Add(e.ExceptionInfo);
        throw;
      }
      // Count the good reads
      if (totalRead >= aLen)
      {
        ReopenInfo.GoodReads++;
      }
      return totalRead;
    }
    /// <summary>
    /// Low level serial send function
    /// Throug Protocol overloaded writedata
    /// </summary>
    /// <param name="aBuffer"></param>
    /// <param name="aOffset"></param>
    /// <param name="aLen"></param>
    /// <returns></returns>
    private bool SerialWriteDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {
      bool result = true;
      try
      {
        serial.Write(aBuffer, aOffset, aLen);
      }
      catch (IOException e)
      {
        result = false;
        // For writes, I/O and timeout faults raise ReopenPortCounter, while argument and state
        // errors do not.
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentNullException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (InvalidOperationException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentOutOfRangeException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (TimeoutException e)
      {
        result = false;
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      return result;
    }

    private bool StreamWriteData(byte[] aBuffer, int aOffset, int aLen)
    {
      bool result = true;
      try
      {
        netStream.Write(aBuffer, aOffset, aLen);
      }
      catch (ArgumentNullException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ObjectDisposedException e)
      {
        result = false;
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      catch (ArgumentOutOfRangeException e)
      {
        result = false;
        throw new PlcDriverException(e.Message,e);
      }
      catch (System.IO.IOException e)
      {
        result = false;
        ReopenInfo.ReopenPortCounter++;
        throw new PlcDriverException(e.Message,e);
      }
      return result;
    }

    protected bool WriteDataRaw(byte[] aBuffer, int aOffset, int aLen)
    {

      try
      {
        if (serial != null) 
        {
          return SerialWriteDataRaw(aBuffer,aOffset,aLen);  
        }
      
        if (tcp != null) 
        {
          return StreamWriteData(aBuffer,aOffset,aLen); 
        }
      }
      catch(PlcDriverException e)
      {
        Logger.Add(e.ExceptionInfo);
        throw;
      }
      // This returns false when no link object exists; a failed write throws instead.
      return false;
    }
    #endregion

    #region PLC READ / WRITE COMMUNICATION LAYER
    /// <summary>
    /// READING THE PLC
    /// Basically called repeatedly by the client driver class,
    /// reading the PLC. here also written in the Read.
    /// client polling of PLC
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public virtual bool ReadData(PlcStruc data)
    {
      bool result = false;
      try
      {
        // Conceivable an old response data resides in the buffer.
        // Optimistic to expect the old telegram had the correct syntax
        // Otherwise this function could be used to clear buffers.
        ClearIoBufferRaw();
        // TXlen and bytesExpected are read after this call and are set nowhere else in this class.
        IndPak(data);       // Make a telegram
        ClearRXbuf();       // Dirty Telegram return buffer ReadData
        RXlen = 0;
        // The write result is not checked here; write failures arrive as PlcDriverException and
        // end in the catch below with false.
        WriteDataRaw(TXbuf, 0, TXlen);
        RXlen = ReadDataRaw(this.RXbuf, 0, bytesExpected);
        // Driver decides how to handle corrupted telegrams
        if (RXlen >= bytesExpected || ExamineRXbuf(bytesExpected))
        {
          result = UdPak(data);
          if (!result)
          {
            DumpBuffers(TXlen, RXlen, (DumpFlags)this.Settings.Options.DumpOptions);
            Logger.Add("Expected {0}  Received {1}", bytesExpected, RXlen);
          }
        }
        else
        {
          if (RXlen > 0)
          {
            DumpBuffers(TXlen, RXlen, (DumpFlags)this.Settings.Options.DumpOptions);
          }
          Logger.Add("Expected {0}  Received {1}", bytesExpected, RXlen);
        }
      }
      catch (PlcDriverException)
      {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// Unpacking the received bytes
    /// Overwritten by the PLC protocol drivers
    /// </summary>
    protected virtual bool UdPak(PlcStruc data)
    {
      return false;
    }

    /// <summary>
    /// Making the telegram in the driver send buffer, TXbuf.
    /// Everything must be overwritten by PLC specific drivers
    /// </summary>
    /// <param name="data"></param>
    protected virtual void IndPak(PlcStruc data)
    {

    }
    #endregion

    #region Dump Telegram Selected

    /// <summary>
    /// Print telegram as ascii and/or binary dump to logfile
    /// </summary>
    protected void DumpBuffers(int aTxLen, int aRxLen, DumpFlags aOption)
    {
      DumpRXTXBuffer("WriteComm ", TXbuf, TXlen, aOption);
      DumpRXTXBuffer("Read_Comm ", RXbuf, RXlen, aOption);
    }

    /// <summary>
    /// Print data transfer buffer
    /// </summary>
    /// <param name="aInfo">Descriptive string</param>
    /// <param name="aBuf">Any binary data buffer</param>
    /// <param name="aLen">Nr of buffer bytes to print</param>
    private void DumpRXTXBuffer(string aInfo, byte[] aBuf, int aLen, DumpFlags aOption)
    {
      DateTime tNow= DateTime.Now;
      string text = tNow.ToLongTimeString();

      StringBuilder sb = new StringBuilder();

      sb.Append(text);
      sb.Append("  ");

      sb.Append(aInfo);
      sb.Append(" Length=");
      sb.Append(aLen);
      sb.Append("  ");

      // The option is tested as bit flags, so 0x21 (ErrorLogging plus DumpAscii) prints the ascii
      // dump and 0x60 prints both.
      if ((aOption & DumpFlags.DumpAscii) != 0)
      {
        Encoding ascii = Encoding.ASCII;

        try
        {
          string cs = ascii.GetString(aBuf,0,aLen);
          sb.Append(cs);
        }
        catch (ArgumentNullException e)
        {
          Logger.Add("null byte encountered. {0}", e.Message);
        }
        Logger.Add(sb.ToString());
      }

      if ((aOption & DumpFlags.DumpBinary) != 0)
      {
        StringBuilder sbGetBinary = new StringBuilder();
        for (int i = 0; i < aLen; i++)
        {
          byte bd = aBuf[i];
          // Hex is written without padding, so bytes 2 and 31 print as "0x2  0x1f  ".
          string binaryString = bd.ToString("x");
          sbGetBinary.Append("0x");
          sbGetBinary.Append(binaryString);
          sbGetBinary.Append("  ");
        }
        sb.Append(sbGetBinary);
        Logger.Add(sb.ToString());
      }
    }

    #endregion


    /// <summary>
    /// Number of bytes for a number of registers, depending on byte size addressing
    /// </summary>
    /// <param name="aAntal"></param>
    /// <returns></returns>
    protected int GetAntalByteRegistre(int aAntal)
    {
      // A setting of 1 counts one byte per register and anything else counts two, so 10 registers
      // give 20 bytes.
      if (Settings.Options.ByteSizeAddressing == 1)
      {
        return aAntal;
      }
      else
      {
        return aAntal * 2;
      }
    }
  }
}
