/*
 * Draws one or more channels of logged values as line plots inside a margin-inset graph area, with
 * axis labels, a hover readout and small picture-box buttons. Control flows from OnPaint into
 * Draw, which recomputes GraphArea and then draws the grid, axes, labels, buttons, crosshair,
 * hover box, cursor and every visible channel in that order. Start, Stop and Reset move the
 * control between its three states, and the state decides whether the scrollbar follows the newest
 * logs, the mouse readout is live, or only the empty axes are drawn. The zoom buttons change how
 * many logs fit into one X graduation, the channel buttons cycle the active channel, and
 * SaveToFile and LoadFromFile round-trip the channel collection through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using LandaDex;

namespace Symerix.WinControls.Graph
{
	[DesignTimeVisible(true)]
	public partial class Plotter : BaseGraph
	{
		/// <summary>
		/// Signature of PlotterStateChanged, which is raised by PreviousChannel and NextChannel.
		/// </summary>
		public delegate void PlotterEventHandler(object sender, PlotterEventArgs e);

		/// <summary>
		/// Reset draws axes only, Running keeps the scroll position on the newest logs, and Stopped
		/// enables the scrollbar and the mouse hover readout.
		/// </summary>
		public enum PlotterState
		{
			Reset = 0,
			Running,
			Stopped,
		}

		//- Member variables  -----------------------------------------
		private PlotterState      m_CurrentState           = PlotterState.Stopped;
		/// <summary>
		/// Chooses how GetFormatForTime turns a log index into an X label and into the hover box
		/// text.
		/// </summary>
		private TimeAxisStyle     m_TimeDisplayStyle       = TimeAxisStyle.IndexDisplay;
		private int               m_YTextAngle;
		private bool              m_ShowHoverY             = false;
		/// <summary>
		/// Index of the first log drawn at the left edge of the graph; it is set from the scrollbar
		/// value or clamped by UpdateScrollbarMaxMin.
		/// </summary>
		private int               m_ScrollOffset;
		private bool              m_ShowZoomButtons        = true;
		private bool              m_ShowChannelButtons     = true;
		/// <summary>
		/// Zoom level: logs per X graduation, kept by the zoom buttons between 1 and 500.
		/// </summary>
		private int               m_LoggingsPerGraduationX = 5;
		private ChannelCollection m_Channels;
		private int               m_GraphMarginLeft        = 50;
		private int               m_GraphMarginTop         = 25;
		private int               m_GraphMarginRight       = 10;
		private int               m_GraphMarginBottom      = 30;
		private Gridline          gridline;
		private AxisLine          axisLineXandY;
		/// <summary>
		/// Last mouse position inside the control; it is only updated while Stopped, so the
		/// crosshair stays put in the other states.
		/// </summary>
		private Point             mouseHoverCoordinates   = new Point();
		//- Drawing -------------------------------------------------
		private int m_ActiveChannelIndex;
		/// <summary>
		/// Taken from the designer size of BnPrevChannel (17 by 17) and used to lay out all four
		/// buttons.
		/// </summary>
		private int buttonWidth;
		private int buttonHeight;
		#region Private BaseGraph Properties
		/// <summary>
		/// The getter always reports the active channel colour, so the Y axis follows channel
		/// switches; Draw also writes that colour through the setter.
		/// </summary>
		public override Color YAxisColor
		{
			get
			{
				return ActiveChannel.ChannelColor;
			}
			set
			{
				base.YAxisColor = value;
			}
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Chart left margin
		/// </summary>
		public int GraphMarginLeft
		{
			get
			{
				return m_GraphMarginLeft;
			}
			set
			{
				// Negative margins are rejected before the field changes; any other value, even
				// one wider than the control, is accepted and shows up as a zero or negative
				// GraphArea.
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}
				m_GraphMarginLeft = value;
				// Resize Chart.
				RefreshDisplay();
			}
		}
		/// <summary>
		/// Chart top margin
		/// </summary>
		public int GraphMarginTop
		{
			get
			{
				return m_GraphMarginTop;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}
				m_GraphMarginTop = value;
				RefreshDisplay();
			}
		}
		/// <summary>
		/// Chart right margin
		/// </summary>
		public int GraphMarginRight
		{
			get
			{
				return m_GraphMarginRight;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}
				m_GraphMarginRight = value;
				RefreshDisplay();
			}
		}
		/// <summary>
		/// Chart bottom margin
		/// </summary>
		public int GraphMarginBottom
		{
			get
			{
				return m_GraphMarginBottom;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}
				m_GraphMarginBottom = value;
				RefreshDisplay();
			}
		}
		/// <summary>
		/// Collection of all the Channels
		/// </summary>
		public ChannelCollection Channels { get { return m_Channels; } set { m_Channels = value; } }
		/// <summary>
		/// Show HoverOver while stopped as crosshair or v-line
		/// </summary>
		public bool ShowHoverY { get { return m_ShowHoverY; } set { m_ShowHoverY = value; } }
		/// <summary>
		/// How many data points (Loggings) fit into one x graduation
		/// </summary>
		public int LoggingsPerGraduationX { get { return m_LoggingsPerGraduationX; } set { m_LoggingsPerGraduationX = value; RefreshDisplay(); } }
		/// <summary>
		/// How the time Xaxis should be displayed
		/// </summary>
		public TimeAxisStyle TimeDisplayStyle
		{
			get
			{
				return m_TimeDisplayStyle;
			}
			set
			{
				if (m_TimeDisplayStyle != value)
				{
					m_TimeDisplayStyle = value;
					RefreshDisplay();
				}
			}
		}
		/// <summary>
		/// Draw the YAxis value text at angle (0-90 deg)
		/// </summary>
		public int YTextAngle
		{
			get
			{
				return m_YTextAngle;
			}
			set
			{
				// Values outside 0 to 90 are not clamped but replaced by 0, so 120 gives 0 rather
				// than 90.
				if (value >= 0 && value <= 90)
				{
					m_YTextAngle = value;
				}
				else
				{
					m_YTextAngle = 0;
				}
				RefreshDisplay();
			}
		}
		/// <summary>
		/// Show the 'Zoom' arrow buttons left and right of graph header
		/// </summary>
		public bool ShowZoomButtons
		{
			get
			{
				return m_ShowZoomButtons;
			}
			set
			{
				m_ShowZoomButtons = value;
				EnableButtons(BnUpperYPlus, value);
				EnableButtons(BnUpperYMinus, value);
			}
		}
		/// <summary>
		/// Show the 'Next Channel' arrow buttons left and right of graph header
		/// </summary>
		public bool ShowChannelButtons
		{
			get
			{
				return m_ShowChannelButtons;
			}
			set
			{
				m_ShowChannelButtons = value;
				EnableButtons(BnNextChannel, value);
				EnableButtons(BnPrevChannel, value);
			}
		}					
		public PlotterState CurrentState { get { return m_CurrentState; } }
		public int ActiveChannelIndex { get { return m_ActiveChannelIndex; } }
		/// <summary>
		/// Null only when the collection itself is null. When the index is past the end, for
		/// example with zero channels, a fresh placeholder channel is built on every call, so
		/// changes made to it are not kept.
		/// </summary>
		public Channel ActiveChannel
		{
			get
			{
				if (m_Channels != null)
				{
					if (m_Channels.Count > m_ActiveChannelIndex)
					{
						return m_Channels[m_ActiveChannelIndex];
					}
					else
					{
						Channel returnChannel = new Channel(0, 100, "Y-info label", false, System.Drawing.Color.Blue);
						returnChannel.XAxisName = "X-axis name";
						return returnChannel;
					}
				}
				else
				{
					return null;
				}
			}
		}
		/// <summary>
		/// One past the last log to draw, clamped to the active channel count: offset 0, 49 logs
		/// visible and 30 logged gives 30.
		/// </summary>
		internal int VisibleLogsEnd
		{
			get
			{
				int end = ScrollOffset + LogsVisible;
				if (ActiveChannel.YAxisValues.Count < end) end = ActiveChannel.YAxisValues.Count;
				return end;
			}
		}
		internal int VisibleLogsStart
		{
			get
			{
				int start = ScrollOffset;
				if (ActiveChannel.YAxisValues.Count < start)
					start = ActiveChannel.YAxisValues.Count;
				return start;
			}
		}
		internal int ScrollOffset
		{
			get
			{
				return m_ScrollOffset;
			}
		}
		/// <summary>
		/// Logs spanned by the X axis: with 5 per graduation and 10 graduations this is 5 × 10 − 1
		/// = 49 intervals, that is 50 points.
		/// </summary>
		internal int LogsVisible
		{
			get
			{
				return LoggingsPerGraduationX * GraduationsX - 1;
			}
		}
		#endregion
		#region Events
		/// <summary>
		/// Raised after every channel switch, not on Start, Stop or Reset.
		/// </summary>
		public event PlotterEventHandler PlotterStateChanged;
		#endregion
		/// <summary>
		/// InitializeComponent must run first because the lines below read the buttons and
		/// scrollbar it creates.
		/// </summary>
		public Plotter()
		{
			// Draw components.

			InitializeComponent();
			m_Channels = new ChannelCollection();
			gridline = new Gridline(this);
			axisLineXandY = new AxisLine(this);
			EnableButtons(BnUpperYMinus,ShowZoomButtons);
			EnableButtons(BnUpperYPlus,ShowZoomButtons);
			EnableButtons(BnNextChannel,ShowChannelButtons);
			EnableButtons(BnPrevChannel,ShowChannelButtons);
			// Same calculation as CalculateGraphArea; Draw repeats it on every paint, so resizing
			// needs no extra handling.
			GraphArea = new Rectangle(ClientRectangle.Left + m_GraphMarginLeft, ClientRectangle.Top + m_GraphMarginTop,
									  ClientRectangle.Width - m_GraphMarginRight - m_GraphMarginLeft,
									  ClientRectangle.Height - m_GraphMarginBottom - m_GraphMarginTop);
			// Starts with the scrollbar hidden and the offset at the first log, the same layout
			// Reset restores.
			plotterHScrollBar.Maximum = LogsVisible;
			plotterHScrollBar.Value = LogsVisible;
			plotterHScrollBar.Visible = false;
			m_ScrollOffset = 0;
			// global button size
			buttonWidth = this.BnPrevChannel.Width;
			buttonHeight = this.BnPrevChannel.Height;
			Win32Kernel.FullFramework();
		}
		
		/// <summary>
		/// Hides and disables together, so a hidden button can't be clicked either.
		/// </summary>
		void EnableButtons(Control aControl, bool aEnable)
		{
			aControl.Enabled = aEnable;
			aControl.Visible = aEnable;
		}

		/// <summary>
		/// Override of Paint event
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// A NullReferenceException from drawing is reported through Trace.Assert, which shows
			// a failed-assertion message, instead of escaping the paint handler; base.OnPaint
			// still runs afterwards.
			if (!Visible) return;
			try
			{
				Draw(e.Graphics);
			}
			catch (NullReferenceException exn)
			{
				System.Diagnostics.Trace.Assert(false, "Plotter.OnPaint graphics null pointer", exn.Message);
			}
			base.OnPaint(e);
		}
		
		/// <summary>
		/// Public so a caller can draw onto any Graphics. Axes and labels come first so the channel
		/// lines and hover box are drawn over them.
		/// </summary>
		public override void Draw(Graphics graphics)
		{
			#region MakeGraphicsPretty
			// Setting graphic Smoothingmode for a smoother look
			SetDrawQuality(graphics);
			#endregion
			// recalculate graph area
			CalculateGraphArea();
			// With a control smaller than its margins, width or height can reach zero, and nothing
			// is drawn after that point.
			if (GraphArea.Width == 0 || GraphArea.Height == 0)
			{
				return;
			}
			#region Draw Axis and Gridline
			gridline.Draw(graphics);
			if (ActiveChannel != null)
				YAxisColor = ActiveChannel.ChannelColor;
			axisLineXandY.Draw(graphics);
			DrawYAxisValues(graphics);
			DrawXAxisValues(graphics);
			DrawChannelButtons();
			DrawZoomButtons();
			#endregion			
			// In Reset only the axes, labels and buttons appear; no data, cursor or hover readout.
			if ( m_CurrentState == PlotterState.Reset )
			{
				return; 
			}
			DrawCrossHair(graphics);
			DrawHoverValuesXY(graphics);			
			
			#region Draw Cursor
			ActiveChannel.ChannelCursor.GraphArea = GraphArea;
			ActiveChannel.ChannelCursor.Draw(graphics);
			#endregion
			#region Draw all the Channels
			// adjust the scrollbar accordingly
			if (ActiveChannel.YAxisValues.Count > LogsVisible && m_CurrentState == PlotterState.Running )
			{
				// Setting Value raises ValueChanged when it changes, and that handler copies it
				// into m_ScrollOffset, so the view trails the newest log: 120 logs with 49 visible
				// gives an offset of 70, showing logs 70 to 119.
				plotterHScrollBar.Maximum = ActiveChannel.YAxisValues.Count;
				plotterHScrollBar.Value = ActiveChannel.YAxisValues.Count - LogsVisible - 1;
			}
			// draw every channel
			for ( int cNr = 0; cNr < Channels.Count; cNr++ )
			{
				Channel currentChannel = Channels[cNr];
				if (currentChannel.Visible)
				{
					// Each channel gets at most LogsVisible + 1 points, since the loop below
					// includes both ends.
					List<Point> ptList = new List<Point>(LogsVisible + 1);
					// Convert YValues to Screen Points between min and max YAxisValues
					int YscreenIdx = 0;
					// The window comes from the active channel, but each channel is also bounded
					// by its own count, so a shorter channel simply ends early. Only the first
					// value of each log entry is plotted.
					for ( int XvalIdx = VisibleLogsStart; XvalIdx <= VisibleLogsEnd && XvalIdx < currentChannel.YAxisValues.Count; XvalIdx++ )
					{
						Point screenPosition = ScreenPosFromValue(currentChannel, YscreenIdx, currentChannel.YAxisValues.LogValues[XvalIdx].Values[0].LogValue);
						ptList.Add(screenPosition);
						YscreenIdx++;
					}
					// Draw the ChannelValues as LinePlot
					if ( ptList.Count >= 2 )
					{
						Point[] ptArray = new Point[ptList.Count];
						ptList.CopyTo(ptArray);
						// Clips every later drawing to GraphArea, so lines beyond Min or Max are
						// cut at the frame. The Region is disposed right away and the clip is
						// never reset.
						using (Region lClip = new Region(GraphArea)) graphics.Clip = lClip;
						// Line Plot
						if (cNr == m_ActiveChannelIndex)
						{
							// draw active channel
							using (Pen lLinePen = new Pen(currentChannel.ChannelColor, 1f)) graphics.DrawLines(lLinePen, ptArray);
						}
						else
						{
							// draw non active channel
							using (Pen lLinePen = new Pen(currentChannel.ChannelColor, 1f)) graphics.DrawLines(lLinePen, ptArray);
						}
					}
				}
			}
			#endregion
		}
		
		/// <summary>
		/// The client rectangle always starts at 0,0, so GraphArea.Left equals GraphMarginLeft;
		/// ScreenPosFromValue relies on this.
		/// </summary>
		void CalculateGraphArea()
		{
			GraphArea = new Rectangle(ClientRectangle.Left + m_GraphMarginLeft, ClientRectangle.Top + m_GraphMarginTop,
									  ClientRectangle.Width - m_GraphMarginRight - m_GraphMarginLeft,
									  ClientRectangle.Height - m_GraphMarginBottom - m_GraphMarginTop);
		}
		
		/// <summary>
		/// The previous-channel button sits half a button width in from the graph's top-left
		/// corner, and the next button sits 1 pixel to its right.
		/// </summary>
		void DrawChannelButtons()
		{
			BnPrevChannel.Left = GraphArea.Left + buttonWidth/2;
			BnPrevChannel.Top = GraphArea.Top + buttonHeight/2;
			BnNextChannel.Left = BnPrevChannel.Right + 1;
			BnNextChannel.Top = GraphArea.Top + buttonHeight/2;
			// ForeColor is only set when Win32Kernel.FullFramework() returns true, while BackColor
			// is set in every case.
			if (Win32Kernel.FullFramework())
			{
				this.BnPrevChannel.ForeColor = ActiveChannel.ChannelColor;
				this.BnNextChannel.ForeColor = ActiveChannel.ChannelColor;
			}
			this.BnPrevChannel.BackColor = GraphAreaColorStart;
			this.BnNextChannel.BackColor = GraphAreaColorStart;
		}
		
		/// <summary>
		/// Placed in a row 2 pixels below the channel buttons, so DrawChannelButtons must run first
		/// in Draw.
		/// </summary>
		void DrawZoomButtons()
		{
			BnUpperYPlus.Left = GraphArea.Left + buttonWidth/2;				// calibrate pos
			BnUpperYPlus.Top = BnPrevChannel.Bottom +2;
			BnUpperYMinus.Left = BnUpperYPlus.Right + 1;	// calibrate pos
			BnUpperYMinus.Top = BnPrevChannel.Bottom +2;
			if (Win32Kernel.FullFramework())
			{
				this.BnUpperYPlus.ForeColor = ActiveChannel.ChannelColor;
				this.BnUpperYMinus.ForeColor = ActiveChannel.ChannelColor;
			}
			this.BnUpperYPlus.BackColor = GraphAreaColorStart;
			this.BnUpperYMinus.BackColor = GraphAreaColorStart;
		}
		
		/// <summary>
		/// Maps a value linearly between the channel's Min (bottom) and Max (top). With min 0, max
		/// 100, value 25, height 200 and bottom 225: 0.25 × 200 = 50, so Y = 175.
		/// </summary>
		Point ScreenPosFromValue( Channel aChannel, int aScreenIdx, double aYdata )
		{			
			double diff = aChannel.MaximumValue - aChannel.MinimumValue;
			double diffPercent = (aYdata - aChannel.MinimumValue) / diff;
			int YpixelPos;
			YpixelPos = GraphArea.Bottom - (int)(diffPercent * (float)GraphArea.Height);
			// Spreads LogsVisible intervals across the width: width 490 and 49 visible give 10 px
			// per log, so screen index 3 lands at 30 + 50 (left margin) = 80.
			float graduationSize = (float)GraphArea.Width / LogsVisible;
			float tmp = (graduationSize * aScreenIdx) + GraphMarginLeft;
			int XpixelPos = (int)Math.Round(tmp);
			return new Point(XpixelPos, YpixelPos);
		}
		
		/// <summary>
		/// Inverse of ScreenPosFromValue. Y is mapped straight to a data value; X is rounded to the
		/// nearest log and shifted by ScrollOffset. Width 500, 49 visible gives 10 px per log, and
		/// mouse X 123 with Left 50 gives 7.3, which rounds to log 7 plus the offset.
		/// </summary>
		BaseGraph.ScreenPlot ValueFromScreenPos( Channel aChannel, int aXpixelPos, int aYpixelPos )
		{
			// get dataValue for y position
			float valuePercent = (float)(GraphArea.Bottom - aYpixelPos) / GraphArea.Height;
			double diff = aChannel.MaximumValue - aChannel.MinimumValue;
			double y = aChannel.MinimumValue + valuePercent * diff;
			// get x pos and index
			float normalizedPos = aXpixelPos - GraphArea.Left;
			float graduationSize = (float)GraphArea.Width / ((float)LogsVisible + 1);	// +1 because of the normalized pos calculation
			float returnedValue = (normalizedPos / graduationSize);
			int xIndex = (int)Math.Round(returnedValue) + ScrollOffset;
			return new BaseGraph.ScreenPlot( xIndex, y );
		}
		
		public void UpdateDisplay()
		{
			RefreshDisplay();
		}

		/// <summary>
		/// Drawn only while Stopped and while the mouse is inside GraphArea, edges included. The
		/// vertical line is always drawn, the horizontal one only with ShowHoverY.
		/// </summary>
		private void DrawCrossHair(Graphics graphics)
		{
			if ( m_CurrentState != PlotterState.Stopped ) return;
			if ( mouseHoverCoordinates.X < GraphArea.Left || mouseHoverCoordinates.X > GraphArea.Right ) return;
			if ( mouseHoverCoordinates.Y < GraphArea.Top || mouseHoverCoordinates.Y > GraphArea.Bottom ) return;
			Pen pen = new Pen( GridlineColor );
			if ( ShowHoverY )
				graphics.DrawLine( pen, (float)GraphArea.Left, (float)mouseHoverCoordinates.Y, 
				                   (float)GraphArea.Right, (float)mouseHoverCoordinates.Y);
			graphics.DrawLine( pen, (float)mouseHoverCoordinates.X, (float)GraphArea.Top, 
			                   (float)mouseHoverCoordinates.X, (float)GraphArea.Bottom);
			pen.Dispose();
		}
		
		/// <summary>
		/// Builds the X and Y texts for the mouse position and draws them in a small box along the
		/// bottom edge of the graph. It uses the same state and bounds checks as DrawCrossHair.
		/// </summary>
		private void DrawHoverValuesXY( Graphics graphics )
		{
			if ( m_CurrentState != PlotterState.Stopped ) return;
			if ( mouseHoverCoordinates.X < GraphArea.Left || mouseHoverCoordinates.X > GraphArea.Right ) return;
			if ( mouseHoverCoordinates.Y < GraphArea.Top || mouseHoverCoordinates.Y > GraphArea.Bottom ) return;
			
			Channel channel = ActiveChannel;
			ScreenPlot screenplotXYvalue = ValueFromScreenPos(channel, mouseHoverCoordinates.X, mouseHoverCoordinates.Y );
			double dataValue = Double.NaN;
			string hoverCoordinateText = string.Empty;
			string xValue = string.Empty;
			string yValue = string.Empty;
			// Without ShowHoverY the stored log value at the hovered index is shown; with it, the
			// value under the mouse's Y position. An index past the end leaves NaN.
			if (!ShowHoverY)
			{
				if ( screenplotXYvalue.Xindex < channel.YAxisValues.Count )
				{
					dataValue = channel.YAxisValues.LogValues[screenplotXYvalue.Xindex].Values[0].LogValue;
				}
			}
			else
			{
				dataValue = screenplotXYvalue.Yvalue;
			}
			// In the NaN case only hoverCoordinateText is filled; xValue and yValue stay empty,
			// and those two are what gets drawn.
			if ( double.IsNaN(dataValue) )
			{
				hoverCoordinateText = GetFormatForTime( screenplotXYvalue.Xindex ) + ", "+ "-" ;
			}
			else
			{
				#region value formatting
				string valueFormat = channel.ValueFormat;
				if ( !string.IsNullOrEmpty(valueFormat) )
					yValue = string.Format(System.Globalization.CultureInfo.CurrentCulture,
					                       valueFormat, dataValue);
				else
					yValue = string.Format(System.Globalization.CultureInfo.CurrentCulture,
					                       "{0:F}", dataValue);
				#endregion
				#region DateTime Formatting
				xValue = GetFormatForTime( screenplotXYvalue.Xindex );
				hoverCoordinateText = xValue + "  " + yValue;
				#endregion
			}
			// hoverCoordinate text calculations
			StringFormat format = new StringFormat();
			format.FormatFlags = StringFormatFlags.NoWrap;
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;
			// The combined text, padded by a space on each side, only sets the box width; X is
			// then drawn left-aligned and Y right-aligned inside the same box.
			SizeF stringSize = graphics.MeasureString(" " + hoverCoordinateText + " ", this.Font);
			// hoverCoordinate text draw position and alignment			
			Color textBkgndColor = channel.ChannelColor;
			Brush BkgndBrush    = new SolidBrush(textBkgndColor);
			// Before GetHoverCoordinateTextRect runs, the hover position must already be inside
			// GraphArea, because the box is placed relative to it.
			Rectangle hoverCoordinateRect = GetHoverCoordinateTextRect( stringSize );
			// draw the textbackground
			Pen borderPen = new Pen(this.GridlineColor);
			Brush yTextBrush  = new SolidBrush(channel.ChannelColor);
			Brush xTextBrush = new SolidBrush(this.XAxisColor);

			Win32Kernel.EasyGradientFill.Fill(graphics, hoverCoordinateRect,
			                                  GraphAreaColorStart,GraphAreaColorEnd,
			                                  Win32Kernel.EasyGradientFill.FillDirection.LeftToRight );
			
			// draw the rectangle border
			graphics.DrawRectangle(borderPen, hoverCoordinateRect);
			// draw the X-Value
			graphics.DrawString(xValue, this.Font, xTextBrush, hoverCoordinateRect, format);
			// draw the Y-Value
			format.Alignment = StringAlignment.Far;
			graphics.DrawString(yValue, this.Font, yTextBrush, hoverCoordinateRect, format);
			xTextBrush.Dispose();
			yTextBrush.Dispose();
			borderPen.Dispose();
			BkgndBrush.Dispose();
			format.Dispose();
		}
		
		/// <summary>
		/// Writes GraduationsY + 1 value labels down the left margin for the active channel, from
		/// Max at the top to Min at the bottom, and then the rotated Y axis name.
		/// </summary>
		void DrawYAxisValues( Graphics graphics)
		{
			// prepare brush for value drawing
			StringFormat yAxisValueStringFormat = new StringFormat();
			yAxisValueStringFormat.FormatFlags = StringFormatFlags.NoWrap;
			yAxisValueStringFormat.Alignment = StringAlignment.Far;
			yAxisValueStringFormat.LineAlignment = StringAlignment.Center;
			Brush yTextBrush = new SolidBrush(ActiveChannel.ChannelColor);			
			// calc position for all gridline values
			float graphicY = GraphArea.Top - Font.Size/2f;
			float spaceBetweenValuesY = (float)GraphArea.Height / GraduationsY;
			float dataValuegraduationLabelCounter = 0;
			// Value step per graduation: min 0, max 100 and 4 graduations give 25, so the labels
			// read 100, 75, 50, 25 and 0.
			double yAxisGraduationValue = (ActiveChannel.MaximumValue - 
			                               ActiveChannel.MinimumValue) / 
			                               GraduationsY;
			string yAxisGraduationText = string.Empty;
			// Counts down from GraduationsY to 0, so there is one more label than graduations.
			for (int index = GraduationsY; index >= 0; --index)
			{
				RectangleF labelRect = new RectangleF(ClientRectangle.Left, graphicY,
				                                    GraphMarginLeft - Font.Size/2f, Font.Size);
				double yGraduationDataValue = ActiveChannel.MaximumValue - 
				                              (yAxisGraduationValue*dataValuegraduationLabelCounter);
				dataValuegraduationLabelCounter++;
				// set the proper format to draw string
				if (ActiveChannel.ValueFormat.Length != 0)
					yAxisGraduationText = string.Format(System.Globalization.CultureInfo.CurrentCulture, 
					                                    ActiveChannel.ValueFormat, yGraduationDataValue);
				else
					yAxisGraduationText = string.Format(System.Globalization.CultureInfo.CurrentCulture, 
					                                    "{0:F}", yGraduationDataValue);
				graphics.DrawString(yAxisGraduationText, Font, yTextBrush, labelRect, yAxisValueStringFormat);
				graphicY += spaceBetweenValuesY;
			}
			// Draw y-axis name
			if (ActiveChannel.YAxisName != String.Empty && ActiveChannel.YAxisName.Length > 0)
			{
				SizeF yAxisNameSize = graphics.MeasureString(ActiveChannel.YAxisName, this.Font);
				int XPosition = GraphArea.Bottom - (int)(yAxisNameSize.Height * 2);
				Rectangle rotatedTextRect = new Rectangle(1, XPosition, (int)yAxisNameSize.Width, (int)yAxisNameSize.Height);
				Win32Kernel.DrawRotatedText(graphics, ActiveChannel.YAxisName, Font, ActiveChannel.ChannelColor, rotatedTextRect,YTextAngle);
			}
			yTextBrush.Dispose();
			yAxisValueStringFormat.Dispose();
		}
		
		/// <summary>
		/// Writes the X labels under the graph, one per graduation, starting at ScrollOffset, and
		/// then the X axis name centred below them.
		/// </summary>
		void DrawXAxisValues( Graphics graphics )
		{
			StringFormat xAxisValueStringFormat = new StringFormat();
			xAxisValueStringFormat.FormatFlags = StringFormatFlags.NoWrap;
			xAxisValueStringFormat.Alignment = StringAlignment.Center;
			xAxisValueStringFormat.LineAlignment = StringAlignment.Center;
			Brush xTextBrush = new SolidBrush(XAxisColor);
			// calc position for all gridline values
			float graphicX = GraphArea.Left;
			// Labels are spaced by graduation while their text steps by LoggingsPerGraduationX
			// logs, so each label sits on a grid line.
			float spaceBetweenValuesX = (float)GraphArea.Width / GraduationsX;
			float labelOffsetY = 4f;
			// One label per graduation, LoggingsPerGraduationX logs apart; Max(1, ...) keeps the step
			// positive. For example, with 5 the labels show the offset, offset + 5, offset + 10, and
			// so on.
			for (int count = this.ScrollOffset; count < ScrollOffset + LogsVisible; count += Math.Max(1, LoggingsPerGraduationX) )
			{
				string xAxisGraduationText = GetFormatForTime( count );
				SizeF stringSize = graphics.MeasureString(xAxisGraduationText, this.Font);
				RectangleF labelRect = new RectangleF(graphicX - (stringSize.Width/2), GraphArea.Bottom + labelOffsetY,
				                                      stringSize.Width, Font.Size);
				graphics.DrawString(xAxisGraduationText, Font, xTextBrush, labelRect, xAxisValueStringFormat);
				graphicX += spaceBetweenValuesX;
			}
			// Draw x-axis name
			if (ActiveChannel.XAxisName != String.Empty && ActiveChannel.XAxisName.Length > 0)
			{
				SizeF xAxisNameSize = graphics.MeasureString(ActiveChannel.XAxisName, this.Font);
				float xPosition = GraphArea.Left + (GraphArea.Width/2);
				float yPosition = GraphArea.Bottom + Font.Size + (labelOffsetY * 3);
				graphics.DrawString(ActiveChannel.XAxisName, this.Font, xTextBrush, xPosition, yPosition, xAxisValueStringFormat);
			}
			xTextBrush.Dispose();
			xAxisValueStringFormat.Dispose();
		}
		
		/// <summary>
		/// use the PreviousChannel (Arrow Button)
		/// </summary>
		public void PreviousChannel()
		{
			// Wraps from the first channel to the last (stays 0 without channels). The event is
			// raised on every switch even though the state itself is unchanged.
			m_ActiveChannelIndex--;
			if ( m_ActiveChannelIndex < 0 )
			{
				m_ActiveChannelIndex = Math.Max(0, Channels.Count - 1);
			}
			if (CurrentState != PlotterState.Running)
				RefreshDisplay();
			if ( PlotterStateChanged != null )
			{
				PlotterStateChanged(this, new PlotterEventArgs(this));
			}
		}
		/// <summary>
		/// use the NextChannel (Arrow Button)
		/// </summary>
		public void NextChannel()
		{
			// Wraps from the last channel back to 0; with no channels it stays at 0. A redraw is
			// skipped while Running.
			m_ActiveChannelIndex++;
			if ( m_ActiveChannelIndex >= Channels.Count )
			{
				m_ActiveChannelIndex = 0;
			}
			if (CurrentState != PlotterState.Running)
				RefreshDisplay();
			if ( PlotterStateChanged != null )
			{
				PlotterStateChanged(this, new PlotterEventArgs(this));
			}
		}
		
		/// <summary>
		/// Turns a log index into X axis text for the current style. For indexes past the active
		/// channel's count, the date styles fall back to DateTime.MinValue.
		/// </summary>
		private string GetFormatForTime( int aLogIndex )
		{
			string returnVal = string.Empty;
			string xValue = string.Empty;
			switch (m_TimeDisplayStyle)
			{
				case TimeAxisStyle.DateTimeDisplay:
					{
						DateTime dateTime;
						// The {0:g} and {0:T} formats follow the current culture, so label widths
						// can change with the locale.
						if ( aLogIndex < ActiveChannel.YAxisValues.Count )
						{				
							dateTime = ActiveChannel.YAxisValues.LogValues[aLogIndex].LogDate;
						}
						else
						{
							dateTime = DateTime.MinValue;
						}
						xValue = string.Format(System.Globalization.CultureInfo.CurrentCulture, 
						                      "{0:g}", dateTime);
						break;
					}
				case TimeAxisStyle.TimeDisplay:
					{
						DateTime dateTime;
						if ( aLogIndex < ActiveChannel.YAxisValues.Count )
						{
							dateTime = ActiveChannel.YAxisValues.LogValues[aLogIndex].LogDate;
						}
						else
						{
							dateTime = DateTime.MinValue;
						}
						xValue = string.Format(System.Globalization.CultureInfo.CurrentCulture, 
						                       "{0:T}", dateTime );
						break;
					}
				case TimeAxisStyle.IndexDisplay:
					xValue = aLogIndex.ToString();
					break;
				// Shows the time elapsed since the first log. Past the last log it uses the first
				// log's time, so the label reads 00sec 000msec.
				case TimeAxisStyle.TimeSpan:
					// first logDate is the baseline for timespan (none before the first log: zero spans)
					DateTime firstLogDate = ActiveChannel.YAxisValues.Count > 0 ? ActiveChannel.YAxisValues.LogValues[0].LogDate : DateTime.MinValue;
					TimeSpan fixedDate = new TimeSpan(firstLogDate.Ticks);
					TimeSpan timePassed;
					if ( aLogIndex < ActiveChannel.YAxisValues.Count )
					{
						DateTime logDate = ActiveChannel.YAxisValues.LogValues[aLogIndex].LogDate;
						timePassed = new TimeSpan(logDate.Ticks);
					}
					else
					{
						DateTime logDate = firstLogDate;
						timePassed = new TimeSpan(logDate.Ticks);
					}
					timePassed = timePassed.Subtract(fixedDate);
					// The largest non-zero unit picks the pattern: 75.5 s gives 01min 15sec
					// 500msec, and 1 h 2 min 3 s gives 01hours 02min 03sec. At the hour and day
					// levels, milliseconds and then seconds are dropped.
					returnVal = "{3:D2}sec {4:D3}msec";
					if ( timePassed.Minutes > 0 )
						returnVal = returnVal.Insert(0, "{2:D2}min ");
					if ( timePassed.Hours > 0 )
						returnVal = "{1:D2}hours {2:D2}min {3:D2}sec";
					if ( timePassed.Days > 0 )
						returnVal = "{0}days {1:D2}hours {2:D2}min";
					xValue = string.Format(System.Globalization.CultureInfo.CurrentCulture,
					                       returnVal,
					                       timePassed.Days, timePassed.Hours, timePassed.Minutes, timePassed.Seconds, timePassed.Milliseconds);
					break;
			}
			return xValue;
		}
		
		/// <summary>
		/// Calculates the HoverValue Display coordinates and sizes
		/// </summary>
		/// <param name="stringSize">graphics stringSize measured before rect is calculated</param>
		/// <returns>A new Rectangle with correct size and position</returns>
		Rectangle GetHoverCoordinateTextRect(SizeF stringSize)
		{
			int textStartX = 0;
			// The box flips to the left of the cursor when it would pass the right edge: mouse X
			// 450, width 80 and Right 500 give 532 > 500, so it starts at 450 − 80 − 2 = 368.
			if ( mouseHoverCoordinates.X + stringSize.Width + 2 > GraphArea.Right)
			{
				textStartX = mouseHoverCoordinates.X - (int)(stringSize.Width + 0.5f) - 2;
			}
			else
			{
				textStartX = mouseHoverCoordinates.X + 2;
			}
			int textHeight = (int)(2 * this.Font.Size);
			int textStartY = GraphArea.Bottom - textHeight - 2;
			
			return new Rectangle(textStartX, textStartY, (int)(stringSize.Width+0.5f), textHeight);
		}
		
		/// <summary>
		/// Fits the scrollbar range to the active channel count after the zoom changes, and hides
		/// the scrollbar when all logs fit.
		/// </summary>
		private void UpdateScrollbarMaxMin()
		{
			//scrollbar handling
			if ( ActiveChannel.YAxisValues.Count > LogsVisible )
			{
				plotterHScrollBar.LargeChange = LogsVisible / 2;
				// A scrollbar's largest reachable Value is Maximum − LargeChange + 1. With 200
				// logs and 49 visible: LargeChange 24 and Maximum 175 give offsets up to 152,
				// whose window runs past the last log and is clamped by VisibleLogsEnd.
				plotterHScrollBar.Maximum = ActiveChannel.YAxisValues.Count - LogsVisible + LogsVisible/2;
				if ( ScrollOffset >= plotterHScrollBar.Maximum )
				{
					m_ScrollOffset = plotterHScrollBar.Maximum - 1;
					plotterHScrollBar.Value = ScrollOffset;
				}
				if ( !plotterHScrollBar.Visible )
					plotterHScrollBar.Show();
			}
			else
			{
				m_ScrollOffset = 0;
				plotterHScrollBar.Maximum = LogsVisible + 1;
				plotterHScrollBar.Value = ScrollOffset;
				if ( plotterHScrollBar.Visible )
					plotterHScrollBar.Hide();
			}
		}
					
		#region EventHandling
		/// <summary>
		/// Zooms in by lowering the logs per graduation: by a fifth above 10 (20 gives 16),
		/// otherwise by one (7 gives 6). At 1 nothing changes.
		/// </summary>
		void BnUpperYPlus_Click(object sender, EventArgs e)
		{
			if (LoggingsPerGraduationX > 1)
			{
				int newZoomValue = 1;
				if (LoggingsPerGraduationX > 10)
				{
					newZoomValue = LoggingsPerGraduationX/5;
					newZoomValue = LoggingsPerGraduationX-newZoomValue;
				}
				else
				{
					newZoomValue = LoggingsPerGraduationX- 1;
				}
				if (newZoomValue >= 1)
				{
					LoggingsPerGraduationX = newZoomValue;
					UpdateScrollbarMaxMin();
					if (CurrentState != PlotterState.Running)
						RefreshDisplay();
				}
			}
		}
		/// <summary>
		/// Zooms out by a fifth above 10 (20 gives 24), otherwise by one. A step that would pass
		/// 500 is dropped entirely, so 450 stays 450 instead of becoming 500.
		/// </summary>
		void BnUpperYMinus_Click(object sender, EventArgs e)
		{
			if (LoggingsPerGraduationX < 500)
			{
				int newZoomValue;
				if (LoggingsPerGraduationX > 10)
				{
					newZoomValue = LoggingsPerGraduationX/5;
					newZoomValue = LoggingsPerGraduationX+newZoomValue;
				}
				else
				{
					newZoomValue = LoggingsPerGraduationX+ 1;
				}				
				if (newZoomValue <= 500)
				{
					LoggingsPerGraduationX = newZoomValue;
					UpdateScrollbarMaxMin();
					if (CurrentState != PlotterState.Running)
						RefreshDisplay();
				}
			}
		}
		void BnNextChannel_Click(object sender, EventArgs e)
		{
			NextChannel();
		}
		void BnPrevChannel_Click(object sender, EventArgs e)
		{
			PreviousChannel();
		}
		
		/// <summary>
		/// Also raised when code sets Value in Draw, Stop, Reset or UpdateScrollbarMaxMin, so those
		/// assignments move the view too.
		/// </summary>
		void plotterHScrollBar_ValueChanged(object sender, EventArgs e)
		{
			m_ScrollOffset = plotterHScrollBar.Value;
			RefreshDisplay();
		}
		/// <summary>
		/// Outside Stopped, moves are ignored and no redraw is asked for.
		/// </summary>
		void Plotter_MouseMove(object sender, MouseEventArgs e)
		{
			if ( m_CurrentState != PlotterState.Stopped ) return;
			mouseHoverCoordinates.X = e.X;
			mouseHoverCoordinates.Y = e.Y;
			RefreshDisplay();
		}
		#endregion
		
		/// <summary>
		/// Hides the scrollbar but asks for no redraw. From then on, each Draw pins the scroll
		/// position to the newest logs.
		/// </summary>
		public void Start()
		{
			if (m_CurrentState == Plotter.PlotterState.Running) return;
			this.m_CurrentState = PlotterState.Running;
			this.plotterHScrollBar.Hide();
		}
		/// <summary>
		/// With fewer logs than fit on screen, only the state changes and the scrollbar is left as
		/// it was. Otherwise the view jumps back to the first log and the scrollbar is shown.
		/// </summary>
		public void Stop()
		{
			m_CurrentState = PlotterState.Stopped;
			if ( ActiveChannel.YAxisValues.Count < LogsVisible )
			{
				RefreshDisplay();
				return;
			}
			else
			{
				plotterHScrollBar.LargeChange = LogsVisible / 2;
				plotterHScrollBar.Maximum = ActiveChannel.YAxisValues.Count;
				plotterHScrollBar.Value = 0;
				plotterHScrollBar.Show();
			}
			RefreshDisplay();
		}
		/// <summary>
		/// Stops first when Running, then clears every channel's logs and cursor offset. The
		/// channels themselves and the active index are kept.
		/// </summary>
		public void Reset()
		{
			if ( m_CurrentState == PlotterState.Running )
				this.Stop();
			m_CurrentState = PlotterState.Reset;
			this.plotterHScrollBar.Hide();
			this.plotterHScrollBar.Maximum = LogsVisible;
			this.plotterHScrollBar.Value = m_ScrollOffset = 0;
			for (int i=0; i < Channels.Count; i++)
			{
				Channels[i].CursorOffset = 0;
				Channels[i].YAxisValues.Clear();
			}
			RefreshDisplay();
		}
		/// <summary>
		/// Save the current channel set into an XML file ending with "graph"
		/// </summary>
		/// <param name="aFilename">filename for the saved channel file, ending ".graph"</param>
		public void SaveToFile ( string aFilename )
		{
			// Leaves the plotter Stopped as a side effect. The StreamWriter overwrites any
			// existing file.
			Stop();
			XmlSerializer serializer = new XmlSerializer( m_Channels.GetType() );
			System.IO.StreamWriter channelFile = new System.IO.StreamWriter( aFilename );
			serializer.Serialize(channelFile, this.Channels);
			channelFile.Close();
		}
		/// <summary>
		/// Returns false without touching anything when the file is missing. Otherwise it clears
		/// the current data, replaces the whole channel collection with the file contents, and ends
		/// Stopped.
		/// </summary>
		public bool LoadFromFile ( string aFilename )
		{
			if (File.Exists(aFilename))
			{
				Reset();
				Start();
				XmlSerializer serializer = new XmlSerializer( m_Channels.GetType() );
				StreamReader channelFile = new StreamReader( aFilename , System.Text.Encoding.UTF8);
				// The active index is not reset, so a file with fewer channels makes ActiveChannel
				// return its placeholder until the user switches channel.
				this.Channels = (ChannelCollection)serializer.Deserialize(channelFile);
				channelFile.Close();
				Stop(); // this runs refreshDisplay...
			}
			else
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Disposes the designer-created components before the base control cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
