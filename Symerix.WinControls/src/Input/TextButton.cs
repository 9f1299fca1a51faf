/*
 * Draws a button by handing all painting to a gradient buffer that the control owns and keeps
 * sized to its own bounds. Property setters write into that buffer and invalidate. Input state
 * changes from the base class are mapped to a normal or pushed buffer state before repainting.
 * Each paint draws the fill, text and border into the buffer, then copies it to the screen.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;
using System.Windows.Forms;


namespace Symerix.WinControls.Input
{
	// This class draws a text button

	[DesignTimeVisible(true)]
	public class TextButton : ButtonKeyboardBase
	{
		internal GradientDrawLib drawBuffer;

		public TextButton()
		{
			// Created before InitializeComponent, so the 80x21 size set there reaches the buffer
			// through OnResize.
			drawBuffer = new GradientDrawLib(Size);
			InitializeComponent();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			// The null check covers any handle or resize event raised before the constructor
			// assigns the buffer.
			if (drawBuffer != null)
				drawBuffer.SetSize(this.Size);
			base.OnHandleCreated (e);
		}

		protected override void OnResize(EventArgs e)
		{
			if (drawBuffer != null)
				drawBuffer.SetSize(this.Size);
			base.OnResize (e);
		}

		private void DoDraw(Graphics gr)
		{
			drawBuffer.SetState(drawBuffer.ButtonState);
			drawBuffer.DrawButton(gr);
			drawBuffer.DrawText(Font);
			// Drawing steps run in order on the buffer, so the border is drawn over the fill and
			// the text.
			drawBuffer.DrawBorder(BorderStyle, ClientRectangle, Focused);
			// Only this call writes to the target graphics; the earlier steps draw into the
			// buffer.
			drawBuffer.DrawFromBuffer(gr);
		}

		protected override void OnPaint(PaintEventArgs pe) 
		{
			DoDraw(pe.Graphics);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// we do nothing here, otherwise the designer will draw the background	
		}

		protected override void SetState(eSelectedState aState) 
		{
			base.SetState(aState);
			// Up and down states repaint at once. Hover states keep the current look. Any other
			// state resets to Normal without invalidating.
			switch(SelectedState)
			{
				case eSelectedState.KeyUp:
				case eSelectedState.MouseUp:
					drawBuffer.SetState(GradientDrawLib.GradientButtonState.Normal);
					base.Invalidate();
					return;
				case eSelectedState.KeyDown:
				case eSelectedState.MouseDown:
					drawBuffer.SetState(GradientDrawLib.GradientButtonState.Pushed);
					base.Invalidate();
					return;
				case eSelectedState.MouseHoverIn:
				case eSelectedState.MouseHoverOut:
					break;
				default:
					drawBuffer.SetState(GradientDrawLib.GradientButtonState.Normal);
					break;
			}
		}

		public virtual string LabelText1
		{
			get {return drawBuffer.Text1;}
			// Setting one value also fills the matching second slot (Text2), as the color setters
			// below do, so both slots stay equal.
			set {drawBuffer.Text1 = value; drawBuffer.Text2 = value; base.Invalidate();}
		}

		public virtual ContentAlignment TextAlign
		{
			get {return drawBuffer.TextAlign;}
			set {drawBuffer.TextAlign = value; base.Invalidate();}
		}

		public Color FrameColor
		{
			get {return drawBuffer.FrameColor;}
			set {drawBuffer.FrameColor = value; base.Invalidate();}
		}

		public virtual Color TextColor1
		{
			get {return drawBuffer.TextColor1;}
			set {drawBuffer.TextColor1 = value; drawBuffer.TextColor2 = value; base.Invalidate();}
		}

		public byte TextAlpha1
		{
			get {return drawBuffer.TextAlpha1;}
			set {drawBuffer.TextAlpha1 = value; base.Invalidate();}
		}

		public virtual Color BackColor1
		{
			get {return drawBuffer.BackColor1;}
			set {drawBuffer.BackColor1 = value; drawBuffer.BackColor2 = value; base.Invalidate();}
		}

		public virtual Color BackColor1Gradient
		{
			get {return drawBuffer.BackColor1Gradient;}
			set {drawBuffer.BackColor1Gradient = value; drawBuffer.BackColor2Gradient = value; base.Invalidate();}
		}


		#region Using/Dispose stuff

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// TextButton
			// 
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.LightGray;
			this.Name = "TextButton";
			this.Size = new System.Drawing.Size(80, 21);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
