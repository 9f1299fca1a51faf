/*
 * Displays a tag's numeric value as text drawn by the gradient base control and, when not
 * read-only, writes a new value to the PLC through IPlcWriter. PlcRefresh copies the tag value
 * into Value when it differs, unless a recent write set skipRefresh, which skips the next two
 * refreshes. OnPaint uses the Text property as a composite format for the value when value
 * formatting is on. The writer limits are stored here and only trigger a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Symerix.Tagdatabase;
using Symerix.WinControls;
using Symerix.PlcControls.Common;
using static Symerix.PlcControls.Common.DesignTags;
using LandaDex;

namespace Symerix.PlcControls
{
	/// <summary>
	/// Label that displays a PLC tag value and can write a new value to the PLC.
	/// </summary>
	[DesignTimeVisible(true)]
	[PlcControlAttribute(true, PlcControlAttribute.ControlTypesEnum.UserPlc_Display)]
	public class PlcLabel : PlcGradientControl, IPlcWriter
	{
		double			m_WriterMinimum;
		/// <summary>
		/// The default upper limit is Int16.MaxValue, 32767.
		/// </summary>
		double			m_WriterMaximum = Int16.MaxValue;
		int				m_WriterMaxDecimals;
		int				skipRefresh;
		PlcNumberFormat NumFormat = new PlcNumberFormat();
		Timer TimerReadDelay = new Timer();
	
		public PlcLabel()
		{
			Size = new Size(110,24);
			// Read-only by default, so SetPlcValue writes nothing until m_PlcReadOnly is cleared.
			m_PlcReadOnly = true;
		}
		public override void PlcRefresh()
		{
			if(skipRefresh <= 0)
			{
				double tagValue = GetTagValue();
				// Value is assigned only when the polled value differs from the stored one.
				if(tagValue != m_Values[0])
					Value = tagValue;
			}
			else
				skipRefresh--;
		}
		
		#region Runtime methods
		// Runtime methods
		//----------------
		
		public double GetPlcValue()
		{
			return this.Value;
		}

		public void SetPlcValue(double aValue)
		{
			if (!m_PlcReadOnly)
			{
				if( this.Tag is WinPlcControlTag ) // Not design mode
				{
					WinPlcControlTag tag = this.Tag as WinPlcControlTag;
					if(tag.Plc != null && tag.Plc.IsOnline)
					{
						skipRefresh = 2;
						Cursor.Current = Cursors.WaitCursor;
						try
						{
							// Flag tags are skipped entirely; for other tags, ReadRecipe replaces
							// tagElement through its out parameter, so the write uses the freshly
							// read element.
							TagElement tagElement = tag.ControlTags[0];
							if( !tagElement.IsFlag )
							{
								if(tag.Plc.ReadRecipe(tagElement.Tag, true, out tagElement))
								{
									tagElement.PlcValueDouble = aValue;
									// After a successful write, Value takes the element's double
									// value rather than aValue itself.
									if(tag.Plc.WriteTag(tagElement))
										this.Value = tagElement.PlcValueDouble;
								}
							}
						}
						finally
						{
							// The finally block restores the cursor even if a read or write
							// throws.
							Cursor.Current = Cursors.Default;
						}
					}
				}
			}
		}
		#endregion Runtime methods

		#region Paint methods
		// Paint methods
		//--------------
		protected override void OnPaint(PaintEventArgs e)
		{
			string		myText = "";
			
			// With formatting on, Text such as "{0} bar" places the value before " bar", formatted
			// through NumFormat; otherwise the plain double is shown.
			if(m_ValueFormatting)
				myText = string.Format(NumFormat, this.Text, new object[] {m_Values[0]});
			else
				myText = m_Values[0].ToString();
			
			// The text and state are set in drawBuffer before base.OnPaint, which does the
			// drawing.
			drawBuffer.Text1 = myText;

			if(Enabled)
				SetState(GradientDrawLib.GradientButtonState.Normal);
			else
				SetState(GradientDrawLib.GradientButtonState.Inactive);

			base.OnPaint (e);

		}
		#endregion Paint methods
		#region External methods
		public double WriterMinimum
		{
			get {return m_WriterMinimum;}
			set 
			{ 
				m_WriterMinimum = value;
				Invalidate();
			}
		}
		public double WriterMaximum
		{
			get {return m_WriterMaximum;}
			set 
			{ 
				m_WriterMaximum = value;
				Invalidate();
			}
		}
		
		public int WriterMaxDecimals
		{
			get {return m_WriterMaxDecimals;}
			set 
			{ 
				m_WriterMaxDecimals = value;
				Invalidate();
			}
		}
	#endregion External methods
	}
}
