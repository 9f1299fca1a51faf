/*
 * Exercises DriverManager the way a caller drives it. Each test gives a manager a throw-away XML
 * settings file and an ID, loads a driver by name and adjusts its TCP line. It then opens the
 * port, goes online and reads or writes PlcStruc2 blocks, where the address band picks runtime
 * data, constant tables, special registers or strings. Load and Online hold the shared setup:
 * LoadDriver, then Settings edits, then OpenPort, then GoOnline, because Settings belongs to the
 * driver just loaded. Controller tests start an EcuServer on a loopback port chosen by the OS and
 * stop it again with the manager's port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EcuStandIn;
using Symerix.PlcDrivers;
using Symerix.Tagdatabase;
using Xunit;

namespace MegatuneII.Tests
{
  // 001 driver library through DriverManager, as PlcManager drives it: settings file and ID,
  // LoadDriver, OpenPort, GoOnline, ReadData/WriteData by address band. The controllers are the
  // EcuStandIn server on 127.0.0.1 (TCP line).
  public class DriverTests
  {
    /// <summary>
    /// A fresh GUID in the name gives each call its own settings file, so one test never reads
    /// entries saved by another.
    /// </summary>
    static string TempFile()
    {
      return Path.Combine(Path.GetTempPath(), "DriverSettings-" + Guid.NewGuid().ToString("N") + ".xml");
    }

    /// <summary>
    /// Settings only exists after LoadDriver, so the TCP fields are set afterwards and override
    /// whatever the driver defaults or a saved entry supplied. Tests that never open a line pass
    /// port 1.
    /// </summary>
    static DriverManager Load(string aDriver, int aPort)
    {
      DriverManager dm = new DriverManager();
      dm.XmlSettingFilename = TempFile();
      dm.XmlSettingID = "WLanTest";
      dm.LoadDriver(aDriver);
      dm.Settings.TCP.IPaddress = "127.0.0.1";
      dm.Settings.TCP.TCPport = aPort;
      dm.Settings.TCP.OneCharSerialTimeout = 30;
      return dm;
    }

    /// <summary>
    /// Asserting both steps makes a test fail at connection setup rather than at its first read.
    /// </summary>
    static DriverManager Online(string aDriver, int aPort)
    {
      DriverManager dm = Load(aDriver, aPort);
      Assert.True(dm.OpenPort(DriverDef.LineMode.Tcp));
      Assert.True(dm.GoOnline());
      return dm;
    }

    /// <summary>
    /// Reads a big-endian 16-bit value where b[i] is the high byte; bytes 0x03, 0xE8 give 0x03E8 =
    /// 1000.
    /// </summary>
    static int Be16(byte[] b, int i)
    {
      return (b[i] << 8) | b[i + 1];
    }

    [Fact]
    public void SettingsStore_SavesReadsListsDeletes()
    {
      string file = TempFile();
      DriverManager dm = new DriverManager();
      dm.XmlSettingFilename = file;
      dm.XmlSettingID = "SerialBGMS2";
      // With no settings file yet, LoadDriver falls back to the driver's defaults, and
      // GetXmlSettings finds nothing for this ID.
      dm.LoadDriver("MegaSquirt2");   // no file yet: the driver's defaults
      Assert.Equal(70, ((MegaSquirt2Settings)dm.Settings).SelectTableDelay);
      Assert.Null(DriverManager.GetXmlSettings(file, "SerialBGMS2", "MegaSquirt2"));

      ((MegaSquirt2Settings)dm.Settings).SelectTableDelay = 5;
      dm.SaveCurrentSettings();
      ((MegaSquirt2Settings)dm.Settings).SelectTableDelay = 6;
      dm.Settings.TCP.TCPport = 4100;
      dm.SaveCurrentSettings();   // replaces the entry
      // A second ID in the same file, so the listing below sees two IDs.
      DriverManager.SaveXmlSetting(file, "WLanBGMS2", "MegaSquirt2", new MegaSquirt2Settings());

      MegaSquirt2Settings back = (MegaSquirt2Settings)DriverManager.GetXmlSettings(file, "SerialBGMS2", "MegaSquirt2");
      Assert.Equal(6, back.SelectTableDelay);
      Assert.Equal(4100, back.TCP.TCPport);
      // Nested address info survives the round trip too: the first write special register still
      // carries the burn command.
      Assert.Equal(PlcCmds.SC_BURN_CONSTANTS, back.AddressInfo.SregWrite[0].SregCommand);
      // Lookup needs both the ID and the driver name; another driver under the same ID is not
      // found.
      Assert.Null(DriverManager.GetXmlSettings(file, "SerialBGMS2", "VEMS"));

      // Maps each ID to its driver names; after two saves under SerialBGMS2 it still lists
      // MegaSquirt2 once, so the second save replaced the first.
      var all = DriverManager.GetXmlNameOfAllUserSettings(file);
      Assert.Equal(2, all.Count);
      Assert.Equal(new[] { "MegaSquirt2" }, all["SerialBGMS2"]);

      // A new manager with the same file and ID takes the saved entry at LoadDriver instead of the
      // defaults.
      DriverManager other = new DriverManager();
      other.XmlSettingFilename = file;
      other.XmlSettingID = "SerialBGMS2";
      other.LoadDriver("MegaSquirt2");
      Assert.Equal(6, ((MegaSquirt2Settings)other.Settings).SelectTableDelay);

      // Deleting removes only that entry; WLanBGMS2 stays, so one ID remains.
      DriverManager.DeleteXmlSettings(file, "SerialBGMS2", "MegaSquirt2");
      Assert.Null(DriverManager.GetXmlSettings(file, "SerialBGMS2", "MegaSquirt2"));
      Assert.Single(DriverManager.GetXmlNameOfAllUserSettings(file));
      File.Delete(file);
    }

    [Fact]
    public void LoadDriver_ByName_UnknownIsSimulator_ConverterFollows()
    {
      DriverManager dm = Load("MegaSquirt2", 1);
      Assert.Equal(DriverManager.eDriverNames.MegaSquirt2, dm.ActiveDriver);
      int flag;
      // The MegaSquirt2 converter puts runtime names in the 100000 band: Runtime.6 becomes 100000
      // + 6 = 100006, and plain address 12 converts back to a Const name.
      Assert.Equal(100006, dm.AddressConverter.UI2PlcAddress("Runtime.6", out flag));
      Assert.Equal("Const.12", dm.AddressConverter.PlcAddress2UI(12, -1));

      // Reloading on the same manager swaps the settings type, the active driver and the address
      // converter together.
      dm.LoadDriver("VEMS");
      Assert.IsType<VEMSSettings>(dm.Settings);
      Assert.Equal(DriverManager.eDriverNames.VEMS, dm.ActiveDriver);
      Assert.IsType<AddressConverterVEMS>(dm.AddressConverter);

      // An unknown name is not an error: the manager falls back to the simulator, with its
      // settings and converter.
      dm.LoadDriver("No such driver");
      Assert.IsType<SimulatorSettings>(dm.Settings);
      Assert.Equal("Simulate", dm.DriverName);
      Assert.IsType<AddressConverterSimulate>(dm.AddressConverter);
    }

    [Fact]
    public void Simulator_WritesAndReadsBackWordsAndString()
    {
      // No server is started; the simulator goes online with port 1 left in its settings.
      DriverManager dm = Online("Simulate", 1);
      PlcStruc2 w = new PlcStruc2(31998, 2);   // the last two words of its memory
      // BitConverter writes and reads in the same native order, so this checks that the stored
      // bytes come back intact.
      BitConverter.GetBytes((short)1234).CopyTo(w.b, 0);
      BitConverter.GetBytes((short)-5).CopyTo(w.b, 2);
      Assert.True(dm.WriteData(w));
      PlcStruc2 r = new PlcStruc2(31998, 2);
      Assert.True(dm.ReadData(r));
      Assert.Equal(1234, BitConverter.ToInt16(r.b, 0));
      Assert.Equal(-5, BitConverter.ToInt16(r.b, 2));

      // A string of 30 words (length word + 58 characters), more than one 28-word transfer,
      // with a word after it that must stay.
      PlcStruc2 marker = new PlcStruc2(1030, 1);
      // Address 1030 is the first word after the string, whose 30 words occupy words 1000 to 1029.
      marker.b[0] = 0x55;
      Assert.True(dm.WriteData(marker));
      string text = new string('x', 57) + "!";
      PlcStruc2 s = new PlcStruc2(301000, 30);
      // The length word holds 58 in its second byte; the characters start at byte 2.
      s.b[1] = 58;
      Encoding.ASCII.GetBytes(text, 0, 58, s.b, 2);
      Assert.True(dm.WriteData(s));

      // The read asks for one word yet all 58 characters come back, so a string read follows its
      // length word rather than the requested count.
      PlcStruc2 sBack = new PlcStruc2(301000, 1);
      Assert.True(dm.ReadData(sBack));
      Assert.Equal(text, Encoding.ASCII.GetString(sBack.b, 2, 58));
      // The marker must still hold 0x55, showing the chunked string write stopped at the string's
      // last word.
      Assert.True(dm.ReadData(marker));
      Assert.Equal(0x55, marker.b[0]);
    }

    [Fact]
    public void Simulator_BlockDecodesEachTagAtItsAddress()
    {
      DriverManager dm = Online("Simulate", 1);
      // Writes 11 and 22 into the first byte of words 200 and 201. Decoding 11 as an Int16 with
      // the next byte zero shows the simulator's words are low byte first.
      PlcStruc2 w = new PlcStruc2(200, 2);
      w.b[0] = 11;
      w.b[2] = 22;
      Assert.True(dm.WriteData(w));
      TagElement a = new TagElement();
      a.InitElement("a", 200, 1, TypeCode.Int16);
      TagElement b = new TagElement();
      b.InitElement("b", 201, 1, TypeCode.Int16);
      TagList tags = new TagList(2) { a, b };

      PlcStruc2 block = new PlcStruc2(200, 2);
      Assert.True(dm.ReadData(block));
      // One block read is split by CopyPlcData, and each tag must get the value at its own
      // address.
      new TagDatabase().CopyPlcData(block, tags, dm.Settings);
      Assert.Equal(11, a.PlcValueInt16);
      Assert.Equal(22, b.PlcValueInt16);
    }

    [Fact]
    public void MegaSquirt2_OverTcp_RuntimeConstantsBurnVersion()
    {
      EcuServer ecu = new EcuServer();
      // Start(0) lets the OS choose a free port and returns it to the driver settings.
      DriverManager dm = Online("MegaSquirt2", ecu.Start(0));
      try
      {
        // The runtime block starts at 100000; 24 registers cover byte 6 (rpm) and byte 16
        // (barometer).
        PlcStruc2 rt = new PlcStruc2(100000, 24);
        Assert.True(dm.ReadData(rt));
        Assert.Equal(1000, Be16(rt.b, 16));   // barometer, 0.1 kPa
        Assert.InRange(Be16(rt.b, 6), 800, 6000);   // rpm

        // Each table has a 5000-address band, so 2 * 5000 + 10 is table 2 at offset 10. The offset
        // counts bytes: 1, 2, 3, 4 land at table bytes 10 to 13, which is why byte 12 holds 3.
        PlcStruc2 w = new PlcStruc2(2 * 5000 + 10, 4);
        new byte[] { 1, 2, 3, 4 }.CopyTo(w.b, 0);
        Assert.True(dm.WriteData(w));
        PlcStruc2 r = new PlcStruc2(2 * 5000 + 10, 4);
        Assert.True(dm.ReadData(r));   // writes get no reply: the read comes after it
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { r.b[0], r.b[1], r.b[2], r.b[3] });
        Assert.Equal(3, ecu.Tables[2][12]);

        // 950000 is the write special register band; the byte written is the number of the table
        // to burn, checked through Burns[2].
        PlcStruc2 burn = new PlcStruc2(950000, 1);
        burn.b[0] = 2;
        Assert.True(dm.WriteData(burn));

        // 900000 reads the version; the first word carries the length 20, and 11 words give 2 + 20
        // bytes.
        PlcStruc2 v = new PlcStruc2(900000, 11);
        Assert.True(dm.ReadData(v));
        Assert.Equal(20, v.b[1]);
        Assert.Equal("MS2 stand-in v1.0.0 ", Encoding.ASCII.GetString(v.b, 2, 20));
        Assert.Equal(1, ecu.Burns[2]);
      }
      finally
      {
        dm.ClosePort();
        ecu.Stop();
      }
    }

    [Fact]
    public void MegaSquirt2_RuntimeReadsTheTableOfRuntimeTableIdx()
    {
      EcuServer ecu = new EcuServer();
      DriverManager dm = Online("MegaSquirt2", ecu.Start(0));
      try
      {
        // A runtime read uses whichever table RuntimeTableIdx names, and the change takes effect
        // on the next read. Address 100040 is offset 40 of table 3.
        ecu.Tables[3][40] = 0x12;
        ((MegaSquirt2Settings)dm.Settings).RuntimeTableIdx = 3;
        PlcStruc2 r = new PlcStruc2(100040, 1);
        Assert.True(dm.ReadData(r));
        Assert.Equal(0x12, r.b[0]);
      }
      finally
      {
        dm.ClosePort();
        ecu.Stop();
      }
    }

    [Fact]
    public void VEMS_OverTcp_RuntimeThroughA_ConstantsBurnVersion()
    {
      EcuServer ecu = new EcuServer();
      DriverManager dm = Online("VEMS", ecu.Start(0));
      try
      {
        // For VEMS the runtime band is read through the controller's realtime block; bytes 2 and 3
        // hold the engine and barometer values.
        PlcStruc2 rt = new PlcStruc2(100002, 2);
        Assert.True(dm.ReadData(rt));
        Assert.Equal(new byte[] { 1, 100 }, new[] { rt.b[0], rt.b[1] });   // engine, baro
        PlcStruc2 rpm = new PlcStruc2(100022, 2);
        Assert.True(dm.ReadData(rpm));
        Assert.InRange(Be16(rpm.b, 0), 800, 6000);

        // Table 3 at offset 7: the second byte lands at table byte 8.
        PlcStruc2 w = new PlcStruc2(3 * 5000 + 7, 2);
        w.b[0] = 9;
        w.b[1] = 8;
        Assert.True(dm.WriteData(w));
        PlcStruc2 r = new PlcStruc2(3 * 5000 + 7, 2);
        Assert.True(dm.ReadData(r));
        Assert.Equal(9, r.b[0]);
        Assert.Equal(8, ecu.Tables[3][8]);

        PlcStruc2 burn = new PlcStruc2(950000, 1);
        burn.b[0] = 3;
        Assert.True(dm.WriteData(burn));

        PlcStruc2 v = new PlcStruc2(900000, 11);
        Assert.True(dm.ReadData(v));
        Assert.Equal("MS2 stand-in v1.0.0 ", Encoding.ASCII.GetString(v.b, 2, 20));
        Assert.Equal(1, ecu.Burns[3]);
      }
      finally
      {
        dm.ClosePort();
        ecu.Stop();
      }
    }

    [Fact]
    public void Tcp_RefusedOrClosedPortFails()
    {
      EcuServer ecu = new EcuServer();
      int port = ecu.Start(0);
      DriverManager dm = Online("MegaSquirt2", port);
      // Stopping the server ends the established connection, so the next read returns false.
      ecu.Stop();
      Assert.False(dm.ReadData(new PlcStruc2(100000, 2)));
      dm.ClosePort();

      // The same port now has no listener and refuses the connection; GoOnline and ReadData then
      // fail without an open port.
      DriverManager refused = Load("MegaSquirt2", port);
      Assert.False(refused.OpenPort(DriverDef.LineMode.Tcp));
      Assert.False(refused.GoOnline());
      Assert.False(refused.ReadData(new PlcStruc2(100000, 2)));
    }

    [Fact]
    public void SwitchingOrDisposingADriver_ClosesItsPort()
    {
      // A bare listener on a free loopback port accepts two connections, one from the manager and
      // one from a driver made directly, so the test can see from the server side that each socket
      // closed.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      DriverManager dm = Load("MegaSquirt2", port);
      List<string> log = new List<string>();
      dm.evErrorMessageEvent += (s, e) => log.Add(e.Msg);
      Assert.True(dm.OpenPort(DriverDef.LineMode.Tcp));
      MegaSquirt2 driver = new MegaSquirt2();
      Assert.True(driver.OpenPort("127.0.0.1", port));
      using (TcpClient ofManager = listener.AcceptTcpClient())
      using (TcpClient ofDriver = listener.AcceptTcpClient())
      {
        // Loading another driver closes the old driver's port and reports it through
        // evErrorMessageEvent.
        dm.LoadDriver("VEMS");
        Assert.Contains(log, m => m.StartsWith("Closing 127.0.0.1"));
        driver.Dispose();
        // A closed socket shows its peer the end of the stream: readable with nothing to read.
        Assert.True(ofManager.Client.Poll(0, SelectMode.SelectRead) && ofManager.Available == 0);
        Assert.True(ofDriver.Client.Poll(0, SelectMode.SelectRead) && ofDriver.Available == 0);
      }
      listener.Stop();
    }

    [Fact]
    public void ShortReplyFails()
    {
      EcuServer ecu = new EcuServer();
      // Both managers connect to the same server port.
      int port = ecu.Start(0);
      DriverManager ms2 = Online("MegaSquirt2", port);
      DriverManager vems = Online("VEMS", port);
      try
      {
        // Table 0 ends at 4999: the controller has 10 of the 20 bytes asked.
        Assert.False(ms2.ReadData(new PlcStruc2(4990, 20)));
        // 4980 + 20 ends exactly at 4999, so all 20 bytes come back.
        Assert.True(ms2.ReadData(new PlcStruc2(4980, 20)));
        // A realtime block setting larger than the 56 bytes the controller sends.
        ((VEMSSettings)vems.Settings).RealTimeBufSz = 60;
        Assert.False(vems.ReadData(new PlcStruc2(100000, 2)));
      }
      finally
      {
        ms2.ClosePort();
        vems.ClosePort();
        ecu.Stop();
      }
    }

    [Fact]
    public void AddressConverter_NamesEachSpecialRegister()
    {
      DriverManager dm = Load("MegaSquirt2", 1);
      // Replacing SregRead shows that names come from list position: 900000 is entry 0 and 900001
      // entry 1, even though both share a command.
      dm.Settings.AddressInfo.SregRead = new[] {
        new SReg("GetVersion", PlcCmds.SC_GETVERSION), new SReg("Second", PlcCmds.SC_GETVERSION) };
      Assert.Equal("GetVersion", dm.AddressConverter.PlcAddress2UI(900000, -1));
      Assert.Equal("Second", dm.AddressConverter.PlcAddress2UI(900001, -1));
    }

    [Fact]
    public void AddressConverterS7300_FlagWordRoundTrips()
    {
      DriverManager dm = Load("Siemens S7-300 MPI", 1);
      int flag;
      // FW.48.3 becomes 100048, with the 3 returned through flag. Converting an address to text
      // and back must give the same number, both in that band and at 1300.
      Assert.Equal(100048, dm.AddressConverter.UI2PlcAddress("FW.48.3", out flag));
      Assert.Equal(3, flag);
      Assert.Equal(100048, dm.AddressConverter.UI2PlcAddress(dm.AddressConverter.PlcAddress2UI(100048, -1), out flag));
      Assert.Equal(1300, dm.AddressConverter.UI2PlcAddress(dm.AddressConverter.PlcAddress2UI(1300, -1), out flag));
    }
  }
}
