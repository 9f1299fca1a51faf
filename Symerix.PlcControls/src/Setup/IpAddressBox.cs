/*
 * Shows one dotted IPv4 address as four borderless text boxes of up to three characters each, with
 * three dot labels between them in one row. The constructor gathers the boxes into IpBoxes and the
 * dots into IpDotBoxes. The key handlers treat the list position of a box as its place in the row,
 * stepping to index-1 or index+1. Text has no field of its own: it joins the four boxes on dots
 * and splits on dots to set them, and IsValid() hands that joined text to IPAddress.Parse. The
 * per-box key handlers filter input, check each field against 0–255 and move focus between fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Symerix.PlcControls.Setup
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class IpAddressBox : UserControl
    {
        #region progate variables and components
        /// <summary>
        /// Four fields in an IPv4 address; the lists are sized from it, with three dots sitting
        /// between four boxes.
        /// </summary>
        private const int mNumOfFields = 4;
        private System.ComponentModel.IContainer components;
        private Label label3;
        private Label label2;
        private TextBox Box4;
        private TextBox Box3;
        private TextBox Box2;
        private Label label1;
        private TextBox Box1;
        /// <summary>
        /// Public list of the field boxes, filled in the constructor; the handlers find the sending
        /// box's position with IndexOf on it.
        /// </summary>
        public List<TextBox> IpBoxes = new List<TextBox>(mNumOfFields);
        List<Label> IpDotBoxes = new List<Label>(mNumOfFields - 1);
        #endregion

        #region constructor
        public IpAddressBox()
        {
            InitializeComponent();
            // The order here must follow screen order, left to right, because the key handlers
            // treat index-1 and index+1 as the neighbouring fields.
            IpBoxes.Add(Box1);
            IpBoxes.Add(Box2);
            IpBoxes.Add(Box3);
            IpBoxes.Add(Box4);
            IpDotBoxes.Add(label1);
            IpDotBoxes.Add(label2);
            IpDotBoxes.Add(label3);
            for (int i = 0; i < mNumOfFields; i++)
            {
                IpBoxes[i].Text = "0";
            }

            for (int i = 0; i < mNumOfFields - 1; i++)
            {
                // Dots take the first box's background so the row reads as one field, and each
                // dot's height follows the box at the same index.
                IpDotBoxes[i].BackColor = IpBoxes[0].BackColor;
                IpDotBoxes[i].Height = IpBoxes[i].Height;
            }
            base.Text = "0.0.0.0";
        }
        #endregion

        #region public interface
        /// <summary>
        /// get appends a dot after every box but the last, so boxes holding 192, 168, 0 and nothing
        /// give "192.168.0.".
        /// </summary>
        public override string Text
        {
            get
            {
                StringBuilder R = new StringBuilder();
                for (int j = 0; j < IpBoxes.Count; j++)
                {
                    R.Append(IpBoxes[j].Text);
                    if (j < IpBoxes.Count - 1) R.Append('.');
                }
                return R.ToString();
            }
            set
            {
                // Null or empty input clears all four boxes.
                if (value != String.Empty && value != null)
                {
                    string[] R = value.Split('.');
                    if (R != null)
                    {
                        // Parts past the fourth are ignored, and a missing part clears its box. A
                        // part longer than three characters clears its box rather than being cut.
                        // For example, "10.1.2" gives 10, 1, 2 and an empty fourth box, and
                        // "1000.1.1.1" leaves the first box empty.
                        for (int j = 0; j < IpBoxes.Count; j++)
                        {
                            if (R.Length > j)
                            {
                                if (R[j].Length > 3) IpBoxes[j].Text = String.Empty;
                                else IpBoxes[j].Text = R[j];
                            }
                            else IpBoxes[j].Text = String.Empty;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < IpBoxes.Count; j++) IpBoxes[j].Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Checks the whole address: any exception from IPAddress.Parse on the joined Text becomes
        /// false.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                System.Net.IPAddress.Parse(Text);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region private interface
        /// <summary>
        /// is Value between 0-255 and Int type.
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        private bool IsValid(string inString)
        {
            // A parse failure, such as empty or non-numeric text, returns false silently. A parsed
            // number outside 0–255 shows a message box before returning false.
            try
            {
                int x = int.Parse(inString);
                if (x >= 0 && x <= 255) return true;
                else MessageBox.Show("Must Be Between 0 and 255", "Out Of Range");
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Wired to each box's GotFocus, so the whole field is selected on entry and the next typed
        /// digit replaces it.
        /// </summary>
        private void Box_Enter(object sender, EventArgs e)
        {
            TextBox t = (TextBox)sender;
            t.SelectAll();
        }

        /// <summary>
        /// Gives a dot the Window background when enabled and the Control background when disabled.
        /// </summary>
        private void label_EnabledChanged(object sender, EventArgs e)
        {
            Label l = sender as Label;
            if (l.Enabled) l.BackColor = SystemColors.Window;
            else l.BackColor = SystemColors.Control;
        }

        private void Box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // The first box has no previous neighbour and the last has no next, so those stay
                // null and block movement past either end.
                int thisBoxIndex = IpBoxes.IndexOf(sender as TextBox);
                TextBox prevTextBox = null;
                TextBox nextTextBox = null;
                if (thisBoxIndex > 0) prevTextBox = IpBoxes[thisBoxIndex - 1];
                if (thisBoxIndex < IpBoxes.Count - 1) nextTextBox = IpBoxes[thisBoxIndex + 1];
                // Right moves on only when the caret is at the end of non-empty text that passes
                // the 0–255 check. A value over 255 shows the range message instead.
                if (IpBoxes[thisBoxIndex].Text != string.Empty && IpBoxes[thisBoxIndex].Text.Length == IpBoxes[thisBoxIndex].SelectionStart)
                {
                    if (IsValid(IpBoxes[thisBoxIndex].Text) && e.KeyCode == Keys.Right && nextTextBox != null)
                    {
                        e.Handled = true;
                        nextTextBox.Focus();
                        nextTextBox.SelectAll();
                    }
                }
                else if (e.KeyCode == Keys.Left && IpBoxes[thisBoxIndex].SelectionStart==0 && IpBoxes[thisBoxIndex].SelectionLength==0 && prevTextBox != null)
                {
                    e.Handled = true;
                    prevTextBox.Focus();
                    prevTextBox.SelectAll();
                }
            }
            else
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// Prevents Entry of Anything that is not a number or Decimal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Box1234_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Unlike KeyDown, the neighbours default to the sender itself. At either end, the
            // Focus calls below simply stay in the same box.
            int thisBoxIndex = IpBoxes.IndexOf(sender as TextBox);
            TextBox prevTextBox = sender as TextBox;
            TextBox nextTextBox = sender as TextBox;
            if (thisBoxIndex > 0) prevTextBox = IpBoxes[thisBoxIndex - 1];
            if (thisBoxIndex < IpBoxes.Count - 1) nextTextBox = IpBoxes[thisBoxIndex + 1];

            // Only '.', digits and backspace (character 8) get through; any other key is marked
            // handled and never reaches the box.
            if (e.KeyChar.ToString() == "." || Char.IsDigit(e.KeyChar) || e.KeyChar == 8)
            {
                if (e.KeyChar.ToString() == ".")
                {
                    // A dot advances only when the field has text that is not wholly selected and
                    // passes the 0–255 check. A failing value is selected for retyping. In the
                    // last box the next box is the box itself, so a valid dot just reselects it.
                    if (IpBoxes[thisBoxIndex].Text != string.Empty && IpBoxes[thisBoxIndex].Text.Length != IpBoxes[thisBoxIndex].SelectionLength)
                    {
                        if (IsValid(IpBoxes[thisBoxIndex].Text))
                        {
                            nextTextBox.Focus();
                            nextTextBox.SelectAll();
                        }
                        else
                        {
                            IpBoxes[thisBoxIndex].SelectAll();
                        }
                    }
                    // A typed dot is always marked handled and never inserted into a field.
                    e.Handled = true;
                }
                else
                {
                    // With two characters present, the typed digit would make three, so the
                    // combined value is checked, with the digit where the caret is. For example,
                    // "25" plus "6" gives 256, which is rejected and the field selected. "25" plus
                    // "5" passes and focus moves to the next field; "52" with "1" typed at the
                    // start gives 152, which passes too.
                    if (IpBoxes[thisBoxIndex].SelectionLength != IpBoxes[thisBoxIndex].Text.Length)
                    {
                        if (IpBoxes[thisBoxIndex].Text.Length == 2)
                        {
                            if (e.KeyChar == 8)
                            {
                                IpBoxes[thisBoxIndex].Text.Remove(IpBoxes[thisBoxIndex].Text.Length - 1, 1);
                                return;
                            }

                            if (!IsValid(IpBoxes[thisBoxIndex].Text.Remove(IpBoxes[thisBoxIndex].SelectionStart, IpBoxes[thisBoxIndex].SelectionLength).Insert(IpBoxes[thisBoxIndex].SelectionStart, e.KeyChar.ToString())))
                            {
                                IpBoxes[thisBoxIndex].SelectAll();
                                e.Handled = true;
                                return;
                            }

                            // A valid third digit is not marked handled. Focus moves to the next
                            // field, but the last box keeps it.
                            if (thisBoxIndex < IpBoxes.Count - 1)
                            {
                                nextTextBox.Focus();
                                nextTextBox.SelectAll();
                            }
                        }
                    }
                    else if (IpBoxes[thisBoxIndex].Text.Length == 0)
                    {
                        // Backspace in an empty field steps back to the previous one. In the first
                        // box, prevTextBox is the box itself.
                        if (e.KeyChar == 8)
                        {
                            prevTextBox.Focus();
                            prevTextBox.SelectAll();
                        }
                    }
                }
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>Get/Set BackColor of the control.</summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }

            set
            {
                base.BackColor = value;
                // Dots copy the first box's background, not value, because the boxes keep their
                // own background and the dots must match them.
                for (int i = 0; i < IpDotBoxes.Count; i++)
                    IpDotBoxes[i].BackColor = IpBoxes[0].BackColor;

            }
        }

        /// <summary>Get/Set ForeColor of the control.</summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }

            set
            {
                base.ForeColor = value;
                // The new colour is pushed to every dot and every box.
                for (int i = 0; i < IpDotBoxes.Count; i++)
                    IpDotBoxes[i].ForeColor = value;
                for (int i = 0; i < IpBoxes.Count; i++)
                    IpBoxes[i].ForeColor = value;
            }
        }

        /// <summary>Get/Set Font of the control.</summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                base.Font = value;
                // Applies the font to each child in Controls, here the four boxes and three dots.
                for (int i = 0; i < Controls.Count; i++)
                {
                    this.Controls[i].Font = value;
                } /* endfor */
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed layout: 24-pixel boxes at x = 0, 32, 64 and 96, with 8-pixel dots between them, in
        /// a 122 by 21 control. Every box shares the same three handlers. Dots are named out of
        /// screen order, but they are only used in whole-list loops.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new Label();
            this.label2 = new Label();
            this.Box4 = new TextBox();
            this.Box3 = new TextBox();
            this.Box2 = new TextBox();
            this.label1 = new Label();
            this.Box1 = new TextBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.ForeColor = SystemColors.WindowText;
            this.label3.Location = new Point(24, 1);
            this.label3.Name = "label3";
            this.label3.Size = new Size(8, 21);
            this.label3.Text = ".";
            this.label3.TextAlign = ContentAlignment.TopRight;
            this.label3.EnabledChanged += new EventHandler(this.label_EnabledChanged);
            // 
            // label2
            // 
            this.label2.ForeColor = SystemColors.WindowText;
            this.label2.Location = new Point(88, 1);
            this.label2.Name = "label2";
            this.label2.Size = new Size(8, 21);
            this.label2.Text = ".";
            this.label2.TextAlign = ContentAlignment.TopRight;
            this.label2.EnabledChanged += new EventHandler(this.label_EnabledChanged);
            // 
            // Box4
            // 
            this.Box4.BorderStyle = BorderStyle.None;
            this.Box4.Location = new Point(96, 1);
            this.Box4.MaxLength = 3;
            this.Box4.Name = "Box4";
            this.Box4.Size = new Size(24, 21);
            this.Box4.TabIndex = 4;
            this.Box4.WordWrap = false;
            this.Box4.GotFocus += new EventHandler(this.Box_Enter);
            this.Box4.KeyPress += new KeyPressEventHandler(this.Box1234_KeyPress);
            this.Box4.KeyDown += new KeyEventHandler(this.Box_KeyDown);
            // 
            // Box3
            // 
            this.Box3.BorderStyle = BorderStyle.None;
            this.Box3.Location = new Point(64, 1);
            this.Box3.MaxLength = 3;
            this.Box3.Name = "Box3";
            this.Box3.Size = new Size(24, 21);
            this.Box3.TabIndex = 3;
            this.Box3.WordWrap = false;
            this.Box3.GotFocus += new EventHandler(this.Box_Enter);
            this.Box3.KeyPress += new KeyPressEventHandler(this.Box1234_KeyPress);
            this.Box3.KeyDown += new KeyEventHandler(this.Box_KeyDown);
            // 
            // Box2
            // 
            this.Box2.BorderStyle = BorderStyle.None;
            this.Box2.Location = new Point(32, 1);
            this.Box2.MaxLength = 3;
            this.Box2.Name = "Box2";
            this.Box2.Size = new Size(24, 21);
            this.Box2.TabIndex = 2;
            this.Box2.WordWrap = false;
            this.Box2.GotFocus += new EventHandler(this.Box_Enter);
            this.Box2.KeyPress += new KeyPressEventHandler(this.Box1234_KeyPress);
            this.Box2.KeyDown += new KeyEventHandler(this.Box_KeyDown);
            // 
            // label1
            // 
            this.label1.ForeColor = SystemColors.WindowText;
            this.label1.Location = new Point(56, 1);
            this.label1.Name = "label1";
            this.label1.Size = new Size(8, 21);
            this.label1.Text = ".";
            this.label1.TextAlign = ContentAlignment.TopRight;
            this.label1.EnabledChanged += new EventHandler(this.label_EnabledChanged);
            // 
            // Box1
            // 
            this.Box1.BorderStyle = BorderStyle.None;
            this.Box1.Location = new Point(0, 1);
            this.Box1.MaxLength = 3;
            this.Box1.Name = "Box1";
            this.Box1.Size = new Size(24, 21);
            this.Box1.TabIndex = 1;
            this.Box1.WordWrap = false;
            this.Box1.GotFocus += new EventHandler(this.Box_Enter);
            this.Box1.KeyPress += new KeyPressEventHandler(this.Box1234_KeyPress);
            this.Box1.KeyDown += new KeyEventHandler(this.Box_KeyDown);
            // 
            // IpAddressBox
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Box2);
            this.Controls.Add(this.Box4);
            this.Controls.Add(this.Box1);
            this.Controls.Add(this.Box3);
            this.Controls.Add(this.label1);
            this.ForeColor = SystemColors.WindowText;
            this.Name = "IpAddressBox";
            this.Size = new Size(122, 21);
            this.ResumeLayout(false);
        }
    }
}
