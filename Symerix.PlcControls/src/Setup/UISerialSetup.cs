/*
 * Shows serial-port settings in five combo boxes and copies them to and from a
 * PlcDrivers.DriverSetting. The constructor builds the boxes, then fills the port, parity and
 * stop-bit lists and selects the first item in each list. SetData turns stored values into list
 * indexes by matching item text, and GetData reads the selections back, treating no selection as
 * the first item. The two methods share only the combo box state.
 */
using System;
using System.IO.Ports;
using LandaDex;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Symerix.PlcControls.Setup
{
  [DesignTimeVisible(false)]
  public class UISerialSetup : UserControl
  {
    private System.ComponentModel.IContainer components;

    private ComboBox coSerialPort;
    private ComboBox coBaud;
    private Label label1;
    private Label label2;
    private Label label3;
    private ComboBox coDatabits;
    private Label label4;
    private ComboBox coStopbits;
    private Label label5;
    private ComboBox coParity;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The baud and data-bit lists are fixed here; the port, stop-bit and parity lists stay empty
    /// until InitPortTypes runs.
    /// </summary>
    private void InitializeComponent()
    {
      this.coSerialPort = new System.Windows.Forms.ComboBox();
      this.coBaud = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.coDatabits = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.coStopbits = new System.Windows.Forms.ComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.coParity = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // coSerialPort
      // 
      this.coSerialPort.Anchor = System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Left
          | System.Windows.Forms.AnchorStyles.Right;
      this.coSerialPort.Location = new System.Drawing.Point(72, 3);
      this.coSerialPort.Name = "coSerialPort";
      this.coSerialPort.Size = new System.Drawing.Size(92, 22);
      this.coSerialPort.TabIndex = 0;
      // 
      // coBaud
      // 
      this.coBaud.Anchor = System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Left
          | System.Windows.Forms.AnchorStyles.Right;
      this.coBaud.Items.Add("1200");
      this.coBaud.Items.Add("2400");
      this.coBaud.Items.Add("4800");
      this.coBaud.Items.Add("9600");
      this.coBaud.Items.Add("14400");
      this.coBaud.Items.Add("19200");
      this.coBaud.Items.Add("38400");
      this.coBaud.Items.Add("57600");
      this.coBaud.Items.Add("115200");
      this.coBaud.Items.Add("230400");
      this.coBaud.Location = new System.Drawing.Point(72, 26);
      this.coBaud.Name = "coBaud";
      this.coBaud.Size = new System.Drawing.Size(92, 22);
      this.coBaud.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(6, 27);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(60, 20);
      this.label1.Text = "Speed";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(6, 3);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(60, 20);
      this.label2.Text = "Port";
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(6, 50);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(60, 20);
      this.label3.Text = "Databit";
      // 
      // coDatabits
      // 
      this.coDatabits.Anchor = System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Left
          | System.Windows.Forms.AnchorStyles.Right;
      this.coDatabits.Items.Add("7");
      this.coDatabits.Items.Add("8");
      this.coDatabits.Location = new System.Drawing.Point(72, 49);
      this.coDatabits.Name = "coDatabits";
      this.coDatabits.Size = new System.Drawing.Size(92, 22);
      this.coDatabits.TabIndex = 2;
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(6, 73);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(60, 20);
      this.label4.Text = "Stopbits";
      // 
      // coStopbits
      // 
      this.coStopbits.Anchor = System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Left
          | System.Windows.Forms.AnchorStyles.Right;
      this.coStopbits.Location = new System.Drawing.Point(72, 72);
      this.coStopbits.Name = "coStopbits";
      this.coStopbits.Size = new System.Drawing.Size(92, 22);
      this.coStopbits.TabIndex = 3;
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(6, 96);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(60, 20);
      this.label5.Text = "Parity";
      // 
      // coParity
      // 
      this.coParity.Anchor = System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Left
          | System.Windows.Forms.AnchorStyles.Right;
      this.coParity.Location = new System.Drawing.Point(72, 95);
      this.coParity.Name = "coParity";
      this.coParity.Size = new System.Drawing.Size(92, 22);
      this.coParity.TabIndex = 4;
      // 
      // UISerialSetup
      // 
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.Controls.Add(this.label5);
      this.Controls.Add(this.coParity);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.coStopbits);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.coDatabits);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.coBaud);
      this.Controls.Add(this.coSerialPort);
      this.Name = "UISerialSetup";
      this.Size = new System.Drawing.Size(170, 120);
      this.ResumeLayout(false);
    }



    public UISerialSetup()
    {
      InitializeComponent();
      // Must follow InitializeComponent, which creates the combo boxes that InitPortTypes fills.
      InitPortTypes();
    }

    /// <summary>
    /// Treats no selection (-1) as the first item so Items lookups stay in range; this assumes the
    /// list is not empty.
    /// </summary>
    private int GetValidIndex(ComboBox aCombo)
    {
      int ind = aCombo.SelectedIndex;

      if (ind < 0)
        ind = 0;

      return ind;
    }

    public bool GetData(PlcDrivers.DriverSetting aData)
    {
      // Port is stored 1-based, so list index 0 ("COM1") becomes 1.
      aData.Serial.Port = GetValidIndex(coSerialPort) + 1;
      // Items are strings, so with no selection the index becomes 0, item "1200" is read and 1200
      // is stored.
      aData.Serial.BaudRate = Convert.ToInt32(coBaud.Items[GetValidIndex(coBaud)]);
      aData.Serial.DataBits = Convert.ToInt32(coDatabits.Items[GetValidIndex(coDatabits)]);

      string aStr = coStopbits.Items[GetValidIndex(coStopbits)].ToString();

      // Stop bits and parity are matched by enum name, ignoring case; with no match the setting
      // keeps its previous value.
      foreach (object aItem in EnumFieldsCF.EnumToArray(new StopBits()))
        if ((string.Compare(aStr, aItem.ToString(), true) == 0))
        {
          aData.Serial.PortStopBits = (StopBits)aItem;
          break;
        }

      // Parity uses the same name matching as stop bits above.
      aStr = coParity.Items[GetValidIndex(coParity)].ToString();

      foreach (object aItem in EnumFieldsCF.EnumToArray(new Parity()))
        if ((string.Compare(aStr, aItem.ToString(), true) == 0))
        {
          aData.Serial.PortParity = (Parity)aItem;
          break;
        }

      return true;
    }

    public void SetData(PlcDrivers.DriverSetting aData)
    {
      // Inverse of GetData: Port 1 selects index 0. Port 0, and a port past the listed ones,
      // give -1, which the next check turns into COM1.
      coSerialPort.SelectedIndex = aData.Serial.Port <= coSerialPort.Items.Count ? aData.Serial.Port - 1 : -1;

      if (coSerialPort.SelectedIndex < 0)
        coSerialPort.SelectedIndex = 0;

      string aStr;
      Int32 aVal;

      aVal = aData.Serial.BaudRate;
      aStr = aVal.ToString();
      // GetCoIndex returns -1 for a value not in the list, which clears the selection; GetData
      // then falls back to the first item.
      coBaud.SelectedIndex = GetCoIndex(coBaud, aStr);

      aVal = aData.Serial.DataBits;
      aStr = aVal.ToString();
      coDatabits.SelectedIndex = GetCoIndex(coDatabits, aStr);
      

      // The enum name is looked up among the items that InitPortTypes built from the same enum.
      aStr = aData.Serial.PortStopBits.ToString();
      coStopbits.SelectedIndex = GetCoIndex(coStopbits, aStr);

      aStr = aData.Serial.PortParity.ToString();
      coParity.SelectedIndex = GetCoIndex(coParity, aStr);
    }

    /// <summary>
    /// Returns the index of the first item equal to aCmp, or -1 if none is equal. Unlike GetData,
    /// the match is case-sensitive. Each item is cast to string, which holds for every item added
    /// in this class.
    /// </summary>
    private int GetCoIndex(ComboBox aCombo, string aCmp)
    {
      List<string> aList = new List<string>();

      foreach (string aItem in aCombo.Items)
        aList.Add(aItem);

      return aList.IndexOf(aCmp);
    }

    private void InitPortTypes()
    {
      string aPortName;
      // Lists COM1 to COM29 on the full framework, COM1 to COM19 otherwise.
      if (Win32Kernel.FullFramework())
      {
        //WindowsForm has additional options
        for (int aPortIndex = 1; aPortIndex < 30; aPortIndex++)
        {
          aPortName = "COM" + aPortIndex.ToString();
          coSerialPort.Items.Add(aPortName);
        }
      }
      else
      {
        // Covers COM1 to COM19, so a stored Port above 19 falls back to COM1 in SetData.
        for (int aPortIndex = 1; aPortIndex < 20; aPortIndex++)
        {
          aPortName = "COM" + aPortIndex.ToString();
          coSerialPort.Items.Add(aPortName);
        }
      }

      // Runs after the port list is filled, because selecting index 0 in an empty list would
      // throw.
      coSerialPort.SelectedIndex = 0;
      coDatabits.SelectedIndex = 0;
      coBaud.SelectedIndex = 0;

      // Items are the enum names, which the name matching in GetData and SetData relies on.
      foreach (object aItem in EnumFieldsCF.EnumToArray(new Parity()))
        coParity.Items.Add(aItem.ToString());
      // Selecting only after the list is filled keeps index 0 valid.
      coParity.SelectedIndex = 0;

      foreach (object aItem in EnumFieldsCF.EnumToArray(new StopBits()))
        coStopbits.Items.Add(aItem.ToString());
      coStopbits.SelectedIndex = 0;
    }
  }
}
