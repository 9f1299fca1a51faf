using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Symerix.WinControls.Input
{
	/// <summary>
	/// Number field with up/down spinners, filled key by key (AddChar) by the keypads. The number
	/// shown is DisplayValue; with FakeDecimals, Value is that number times 10^MaxDecimals (a PLC
	/// integer holding a fixed-point number), otherwise the same. The limits are in Value's units.
	/// </summary>
	[DesignTimeVisible(true)]
	public class NumericSpinbox : UserControl, ISupportInitialize
	{
		public enum KeyBehaviour
		{
			Nothing,
			ChangeFocus,
			Incrediment,
		}

		double		mValue;
		string		mText = "0";
		double		m_Minimum;
		double		m_Maximum = 100;
		double		m_Increment = 1;
		int			m_MaxDecimals;
		bool		m_FakeDecimals;
		bool		m_Initializing;
		string		m_Prefix = String.Empty;
		string		m_Suffix = String.Empty;
		Color		m_TextBackColor = SystemColors.Window;
		Color		m_TextForeColor = SystemColors.WindowText;
		Font		m_TextFont;
		KeyBehaviour m_KeyEnterBehaviour = KeyBehaviour.Nothing;
		KeyBehaviour m_KeyLeftRightBehaviour = KeyBehaviour.Nothing;
		KeyBehaviour m_KeyUpDownBehaviour = KeyBehaviour.Incrediment;
		SpinnerUp	spinUp;
		SpinnerDown	spinDown;

		public NumericSpinbox()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			spinUp = new SpinnerUp();
			spinDown = new SpinnerDown();
			spinUp.SpinCount += delegate { Spin(1); };
			spinDown.SpinCount += delegate { Spin(-1); };
			Controls.Add(spinUp);
			Controls.Add(spinDown);
			Size = new Size(100, 21);
		}

		/// <summary>
		/// The decimal separator of the current culture, which Convert.ToDouble parses with.
		/// </summary>
		public static string DecimalChar
		{
			get { return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator; }
		}

		/// <summary>
		/// True when aText is a number as typed so far: an optional '-', at least one digit, then
		/// at most one aDecimalChar followed by at most aMaxDecimals digits ("12." passes).
		/// </summary>
		public static bool ValidateInput(string aText, string aDecimalChar, int aMaxDecimals)
		{
			string lText = aText.StartsWith("-") ? aText.Substring(1) : aText;
			int lDot = lText.IndexOf(aDecimalChar);
			string lWhole = (lDot < 0) ? lText : lText.Substring(0, lDot);
			string lDecimals = (lDot < 0) ? String.Empty : lText.Substring(lDot + aDecimalChar.Length);
			if (lWhole.Length == 0 || (lDot >= 0 && aMaxDecimals <= 0) || lDecimals.Length > aMaxDecimals)
				return false;
			foreach (char c in lWhole + lDecimals)
				if (!Char.IsDigit(c))
					return false;
			return true;
		}

		/// <summary>
		/// Appends a typed digit or decimal separator when the result is still a valid number
		/// (a lone "0" is replaced). Backspace does nothing: the keypad trims the value itself.
		/// </summary>
		public void AddChar(char aChar)
		{
			if (aChar == '\b')
				return;
			string lText = (mText == "0" && Char.IsDigit(aChar)) ? aChar.ToString() : mText + aChar;
			if (lText == DecimalChar)
				lText = "0" + lText;
			if (ValidateInput(lText, DecimalChar, m_MaxDecimals))
			{
				mText = lText;
				mValue = Convert.ToDouble(lText);
				Invalidate();
			}
		}

		/// <summary>
		/// Empties the field; the value is then 0.
		/// </summary>
		public void Clear()
		{
			mText = String.Empty;
			mValue = 0;
			Invalidate();
		}

		/// <summary>
		/// True when Value lies within Minimum..Maximum; otherwise the number is shown in red.
		/// </summary>
		public bool ValidateValue()
		{
			Invalidate();
			return Value >= m_Minimum && Value <= m_Maximum;
		}

		void Spin(int aDirection)
		{
			Value = Math.Min(m_Maximum, Math.Max(m_Minimum, Value + aDirection * m_Increment));
		}

		double FakeFactor
		{
			get { return m_FakeDecimals ? Math.Pow(10, m_MaxDecimals) : 1; }
		}

		#region ISupportInitialize
		public void BeginInit()
		{
			m_Initializing = true;
		}

		public void EndInit()
		{
			m_Initializing = false;
			DisplayValue = mValue;
		}
		#endregion

		#region Keys
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
					return m_KeyUpDownBehaviour != KeyBehaviour.Nothing;
				case Keys.Left:
				case Keys.Right:
					return m_KeyLeftRightBehaviour != KeyBehaviour.Nothing;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
					e.Handled = DoKey(m_KeyUpDownBehaviour, e.KeyCode == Keys.Up);
					break;
				case Keys.Left:
				case Keys.Right:
					e.Handled = DoKey(m_KeyLeftRightBehaviour, e.KeyCode == Keys.Right);
					break;
				case Keys.Enter:
					e.Handled = DoKey(m_KeyEnterBehaviour, true);
					break;
			}
			base.OnKeyDown(e);
		}

		bool DoKey(KeyBehaviour aBehaviour, bool aForward)
		{
			if (aBehaviour == KeyBehaviour.Incrediment)
				Spin(aForward ? 1 : -1);
			else if (aBehaviour == KeyBehaviour.ChangeFocus && Parent != null)
				Parent.SelectNextControl(this, aForward, true, true, true);
			return aBehaviour != KeyBehaviour.Nothing;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (Char.IsDigit(e.KeyChar) || e.KeyChar.ToString() == DecimalChar)
			{
				AddChar(e.KeyChar);
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}
		#endregion

		#region Drawing
		protected override void OnLayout(LayoutEventArgs e)
		{
			spinUp.Location = new Point(ClientSize.Width - spinUp.Width, 0);
			spinDown.Location = new Point(ClientSize.Width - spinDown.Width, ClientSize.Height - spinDown.Height);
			base.OnLayout(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			using (SolidBrush lBack = new SolidBrush(m_TextBackColor))
				gr.FillRectangle(lBack, ClientRectangle);
			Rectangle lTextRect = new Rectangle(2, 0, spinUp.Left - 4, ClientSize.Height);
			StringFormat lFormat = new StringFormat(StringFormatFlags.NoWrap);
			lFormat.Alignment = StringAlignment.Far;
			lFormat.LineAlignment = StringAlignment.Center;
			bool lInRange = Value >= m_Minimum && Value <= m_Maximum;
			using (SolidBrush lFore = new SolidBrush(lInRange ? m_TextForeColor : Color.Red))
				gr.DrawString(Text, TextFont, lFore, lTextRect, lFormat);
			lFormat.Dispose();
			Rectangle lFrame = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			gr.DrawRectangle(Pens.Gray, lFrame);
			if (Focused)
				FocusFrame.DrawFocusRect(gr, lFrame);
		}
		#endregion

		#region Properties
		/// <summary>
		/// The number as shown, rounded to MaxDecimals; setting it shows it.
		/// </summary>
		internal double DisplayValue
		{
			get { return mValue; }
			set
			{
				mValue = value;
				mText = Math.Round(value, Math.Max(0, Math.Min(15, m_MaxDecimals))).ToString(CultureInfo.CurrentCulture);
				if (!m_Initializing)
					Invalidate();
			}
		}

		public double Value
		{
			get { return m_FakeDecimals ? Math.Round(mValue * FakeFactor) : mValue; }
			set { DisplayValue = value / FakeFactor; }
		}

		/// <summary>
		/// The text shown: Prefix, the number as typed or set, Suffix.
		/// </summary>
		[Browsable(false)]
		public override string Text
		{
			get { return m_Prefix + mText + m_Suffix; }
			set { base.Text = value; }
		}

		public double Minimum
		{
			get { return m_Minimum; }
			set { m_Minimum = value; Invalidate(); }
		}

		public double Maximum
		{
			get { return m_Maximum; }
			set { m_Maximum = value; Invalidate(); }
		}

		public double Increment
		{
			get { return m_Increment; }
			set { m_Increment = value; }
		}

		public int MaxDecimals
		{
			get { return m_MaxDecimals; }
			set { m_MaxDecimals = value; }
		}

		public bool FakeDecimals
		{
			get { return m_FakeDecimals; }
			set { m_FakeDecimals = value; }
		}

		public string Prefix
		{
			get { return m_Prefix; }
			set { m_Prefix = value; Invalidate(); }
		}

		public string Suffix
		{
			get { return m_Suffix; }
			set { m_Suffix = value; Invalidate(); }
		}

		public Color TextBackColor
		{
			get { return m_TextBackColor; }
			set { m_TextBackColor = value; Invalidate(); }
		}

		public Color TextForeColor
		{
			get { return m_TextForeColor; }
			set { m_TextForeColor = value; Invalidate(); }
		}

		public Font TextFont
		{
			get { return (m_TextFont != null) ? m_TextFont : Font; }
			set { m_TextFont = value; Invalidate(); }
		}

		public KeyBehaviour KeyEnterBehaviour
		{
			get { return m_KeyEnterBehaviour; }
			set { m_KeyEnterBehaviour = value; }
		}

		public KeyBehaviour KeyLeftRightBehaviour
		{
			get { return m_KeyLeftRightBehaviour; }
			set { m_KeyLeftRightBehaviour = value; }
		}

		public KeyBehaviour KeyUpDownBehaviour
		{
			get { return m_KeyUpDownBehaviour; }
			set { m_KeyUpDownBehaviour = value; }
		}
		#endregion
	}
}
