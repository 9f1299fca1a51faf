/*
 * Shows a borderless status popup on its own thread, centred over an owner form, with one line of
 * centred text. ShowWindow records the owner's bounds, starts a thread that creates the form and
 * shows it modally, then blocks until Load has run. StatusText can be set from any thread. Before
 * the window handle exists the text is parked in a static that the constructor shows, and after
 * that it is marshalled with Invoke. CloseWindow marshals close and dispose onto the form's
 * thread, which ends its ShowDialog. InstallPlcError feeds a PLC manager's logged messages into
 * the status text.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Symerix.PlcDrivers;
using static LandaDex.MessageLogger;
using System;
using System.Reflection;

namespace MegatuneII
{
  public sealed class StatusSimpleText : Form
  {
    private delegate void DelegateCloseStatus();
    private DelegateCloseStatus m_delegateClose;
    private Image m_SplashImage;

    private static Thread InstanceCaller;
    private static StatusSimpleText m_instance;

    /// <summary>
    /// These are copied on the caller's thread in ShowWindow, so Load can centre the form without
    /// reading the owner form from another thread.
    /// </summary>
    private static int m_OwnerLeft;
    private static int m_OwnerTop;
    private static int m_OwnerWidth;
    private static int m_OwnerHeight;
    /// <summary>
    /// Holds text set before the form's window exists; only the last value is kept, and the
    /// constructor shows what was set before it ran.
    /// </summary>
    private static string m_TempStatus = string.Empty;
    /// <summary>
    /// This is volatile so the polling loop in ShowWindow sees the write made by the form thread in
    /// Load.
    /// </summary>
    private static volatile bool m_Created = false;

    private Assembly thisAssembly = Assembly.GetExecutingAssembly();
    private string thisAssemblyPath = Assembly.GetExecutingAssembly().GetName().Name.Replace( ' ', '_' );
    private string m_StatusText = string.Empty;
    private static PlcManager Plc;

    private System.ComponentModel.IContainer components;

    public StatusSimpleText()
    {
      InitializeComponent();
      // The close delegate is built only when the form is created on the thread started by
      // ShowWindow, and CloseWindow invokes it.
      if ( InstanceCaller != null )
      {
        m_delegateClose = new DelegateCloseStatus( InternalCloseWindow );
      }
      if ( !string.IsNullOrEmpty( m_TempStatus ) )
      {
        SetStatusInfo( m_TempStatus );
      }
    }

    private void StatusSimpleText_Load( object sender, EventArgs e )
    {
      // Example: an owner at Left 100 with Width 800 and a form 240 wide gives Left = 100 + (800 -
      // 240) / 2 = 380.
      base.Left = m_OwnerLeft + ( m_OwnerWidth - base.Width ) / 2;
      base.Top = m_OwnerTop + ( m_OwnerHeight - base.Height ) / 2;

      // Setting this flag releases the waiting loop in ShowWindow.
      m_Created = true;
    }

    private void SetStatusInfo( string aText )
    {
      m_StatusText = aText;
      // Invalidate queues a repaint, so OnPaint draws the new text. The StatusText setter makes
      // this run on the form's thread.
      this.Invalidate();
    }

    protected override void OnPaint( PaintEventArgs e )
    {
      Graphics gfx = e.Graphics;

      Brush tBrush = new SolidBrush( this.ForeColor );
      SizeF MessageSize = new SizeF();

      MessageSize = gfx.MeasureString( m_StatusText, this.Font );
      float xPos = ( this.Width - MessageSize.Width ) / 2;
      float yPos = ( this.Height - MessageSize.Height ) / 2;

      gfx.DrawString( m_StatusText, this.Font, tBrush, xPos, yPos );
    }

    protected override void OnPaintBackground( PaintEventArgs e )
    {
      base.OnPaintBackground( e );

      Graphics gfx = e.Graphics;
      // The border is drawn to Width-1 and Height-1 so the right and bottom edges fall inside the
      // borderless form.
      Pen borderPen = new Pen( Color.Red, 0.1f );
      gfx.DrawRectangle( borderPen, 0, 0, this.Width - 1, this.Height - 1 );
    }

    private void InternalCloseWindow()
    {
      // Closing ends ShowDialog, so MyStatusThreadFunc returns and the status thread exits.
      this.Close();
      this.Dispose();
    }

    private static void MyStatusThreadFunc()
    {
      m_instance = new StatusSimpleText();
      m_instance.TopMost = false;
      // ShowDialog runs a modal message loop that keeps this thread alive until the form closes.
      // TopMost here overrides the true set in InitializeComponent.
      m_instance.ShowDialog();
    }

    private static void evPlcErrorLoggerEvent( object sender, MessageLoggedEventArgs e )
    {
      StatusText = e.Msg;
    }
    public static void InstallPlcError( PlcManager aPlc )
    {
      Plc = aPlc;
      Plc.Logger.evMessageLoggedEvent += new EventHandler<MessageLoggedEventArgs>( evPlcErrorLoggerEvent );
    }
    public static void RemovePlcError()
    {
      // Removal works with a new delegate because delegate equality compares target and method.
      // InstallPlcError must have run first so that Plc is set.
      Plc.Logger.evMessageLoggedEvent -= new EventHandler<MessageLoggedEventArgs>( evPlcErrorLoggerEvent );
      Plc = null;
    }

    public static void ShowWindow( Form aOwner )
    {
      Application.DoEvents();
      m_Created = false;
      m_OwnerLeft = aOwner.Left;
      m_OwnerTop = aOwner.Top;
      m_OwnerWidth = aOwner.Width;
      m_OwnerHeight = aOwner.Height;

      InstanceCaller = new Thread( new ThreadStart( MyStatusThreadFunc ) );
      InstanceCaller.Name = "StatusSimpleText";
      InstanceCaller.Start();

      // wait until the other thread has finished intitializing the form
      while ( !m_Created )
      {
        // Polls every 50 ms until Load on the status thread sets m_Created. There is no timeout.
        Thread.Sleep( 50 );
      }
    }

    private delegate void StatusChangedHandle( string aStatusInfo );
    public static string StatusText
    {
      set
      {
        // Invoke needs a window handle, so until one exists the text is parked in m_TempStatus.
        if ( ( m_instance == null ) || !m_instance.IsHandleCreated )
        {
          m_TempStatus = value;
        }
        else
        {
          // Invoke is synchronous, so the caller waits until the form thread has stored the text.
          m_instance.Invoke( new StatusChangedHandle(
          delegate( string str )
          {
              m_instance.SetStatusInfo( str );
          } ), value );
        }
      }
    }

    public static void CloseWindow()
    {
      try
      {
        Application.DoEvents();
        if ( m_instance != null )
        {
          m_instance.Invoke( m_instance.m_delegateClose );
          // Clearing the instance sends later StatusText values to m_TempStatus instead of
          // invoking a disposed form.
          m_instance = null;
        }
      }
      catch ( Exception )
      {
        // can get exception IsDisposed because other thread has already ended.
      }
    }

    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF( 96F, 96F );
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = Color.LightBlue;
      this.ClientSize = new Size( 240, 39 );
      this.ControlBox = false;
      this.Font = new Font( "Tahoma", 9F, FontStyle.Bold );
      this.FormBorderStyle = FormBorderStyle.None;
      this.MinimizeBox = false;
      this.Name = "StatusSimpleText";
      this.TopMost = true;
      this.Load += new EventHandler( this.StatusSimpleText_Load );
      this.ResumeLayout( false );
    }
  }
}
