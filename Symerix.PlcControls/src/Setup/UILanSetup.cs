/*
 * Edits a driver setting's TCP address and port. SetData copies the setting into an IP address box
 * and a port text box, and GetData copies them back, parsing the port as an integer. Typing in the
 * port box is limited to digits and backspace. The color and font setters pass their values on to
 * the child controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Symerix.PlcControls.Setup
{
  [DesignTimeVisible(false)]
  public class UILanSetup : UserControl
  {
    private System.ComponentModel.IContainer components = null;

    private Label label1;
    private Label label2;
    public IpAddressBox ipAddressBox1;
    public TextBox edIpPort;

    public UILanSetup()
    {
      InitializeComponent();
    }

    public bool GetData(PlcDrivers.DriverSetting aData)
    {
      // The address is written before the port is parsed, so it is stored even when GetData
      // returns false. If the port text does not convert (for example an empty box), the port
      // becomes 0 and GetData returns false.
      aData.TCP.IPaddress = this.ipAddressBox1.Text;
      try
      {
        aData.TCP.TCPport = Convert.ToInt32(this.edIpPort.Text);
      }
      catch (Exception)
      {
        aData.TCP.TCPport = 0;
        return false;
      }

      return true;
    }

    public void SetData(PlcDrivers.DriverSetting aData)
    {
      this.ipAddressBox1.Text = aData.TCP.IPaddress;
      // A port left at 0 by a failed GetData shows here as "0".
      this.edIpPort.Text = aData.TCP.TCPport.ToString();
    }

    void Ed_IpField_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Rejects every non-digit key but backspace (code 8); only typing is filtered, so GetData
      // still guards the parse.
      if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
        e.Handled = true;
    }


    public override Color BackColor
    {
      set
      {
        base.BackColor = value;
        ipAddressBox1.BackColor = value;
      }
    }

    public override Color ForeColor
    {
      set
      {
        base.ForeColor = value;
        ipAddressBox1.ForeColor = value;
        edIpPort.ForeColor = value;
      }
    }

    public override Font Font
    {
      set
      {
        base.Font = value;
        // The font goes to every child control, including both labels.
        for (int aIndex = 0; aIndex < Controls.Count; aIndex++)
          Controls[aIndex].Font = value;
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.edIpPort = new System.Windows.Forms.TextBox();
      this.ipAddressBox1 = new Symerix.PlcControls.Setup.IpAddressBox();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(1, 3);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(24, 18);
      this.label1.Text = "IP";
      // 
      // label2
      // 
      this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.label2.Location = new System.Drawing.Point(1, 27);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(32, 18);
      this.label2.Text = "Port";
      // 
      // edIpPort
      // 
      this.edIpPort.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.edIpPort.Location = new System.Drawing.Point(31, 26);
      this.edIpPort.MaxLength = 5;
      this.edIpPort.Name = "edIpPort";
      this.edIpPort.Size = new System.Drawing.Size(58, 21);
      this.edIpPort.TabIndex = 4;
      this.edIpPort.Text = "4002";
      this.edIpPort.WordWrap = false;
      this.edIpPort.KeyPress += new KeyPressEventHandler(Ed_IpField_KeyPress);
      // 
      // ipAddressBox1
      // 
      this.ipAddressBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.ipAddressBox1.ForeColor = SystemColors.WindowText;
      this.ipAddressBox1.Location = new System.Drawing.Point(31, 1);
      this.ipAddressBox1.Name = "ipAddressBox1";
      this.ipAddressBox1.Size = new System.Drawing.Size(136, 21);
      this.ipAddressBox1.TabIndex = 0;
      // 
      // UILanSetup
      // 
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = SystemColors.Window;
      this.Controls.Add(this.edIpPort);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.ipAddressBox1);
      this.Name = "UILanSetup";
      this.Size = new System.Drawing.Size(170, 50);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
