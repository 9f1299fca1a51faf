/*
 * Turns a picture box into a press-and-hold spin button that raises SpinCount once on mouse down
 * and then repeatedly while the button stays pressed. Mouse down swaps in the pressed image,
 * counts once and starts the delay timer. The delay timer's single tick hands off to the repeat
 * timer, which counts on each tick. Mouse up stops both timers and restores the normal image.
 * SpinnerUp supplies the two images and sizes itself to them.
 */
using System;
using System.Windows.Forms;

namespace Symerix.WinControls.Input
{
    /// <summary>
    /// Base spinner from which spin button controls derive
    /// </summary>
    abstract class SpinnerBase : PictureBox
    {
        /// <summary>
        /// delayTimer holds the start delay, and repeatTimer repeats the count until release.
        /// </summary>
        private Timer delayTimer = new Timer(),
            repeatTimer = new Timer();

        public SpinnerBase()
        {
            this.SizeMode = PictureBoxSizeMode.StretchImage;
            // At these intervals, holding for one second gives roughly five counts: the press
            // itself, then repeats near 775, 850, 925 and 1000 ms.
            this.delayTimer.Interval = 700;
            this.repeatTimer.Interval = 75;
            this.delayTimer.Tick += new EventHandler(TimerEventStart);
            this.repeatTimer.Tick += new EventHandler(TimerEventCount);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (SpinImagePressed != null && this.Image != SpinImagePressed)
            {
                this.Image = SpinImagePressed;
            }
            // Counting here means a quick click still counts exactly once, even when released
            // before the delay elapses.
            OnSpinCount(new EventArgs());
            this.delayTimer.Enabled = true;
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Both timers are stopped because release can come during the delay or during
            // repeating.
            this.delayTimer.Enabled = false;
            this.repeatTimer.Enabled = false;
            if (SpinImageNormal != null && this.Image != SpinImageNormal)
            {
                this.Image = SpinImageNormal;
            }
            base.OnMouseUp(e);
        }
        private void TimerEventStart(Object sender, EventArgs myEventArgs)
        {
            // The delay timer turns itself off so the handoff to repeating happens once per press.
            this.delayTimer.Enabled = false;
            this.repeatTimer.Enabled = true;
        }
        private void TimerEventCount(Object sender, EventArgs myEventArgs)
        {
            OnSpinCount(new EventArgs());
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                delayTimer.Dispose();
                repeatTimer.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// When either image is null, the press and release handlers leave the current image
        /// unchanged.
        /// </summary>
        internal System.Drawing.Bitmap SpinImageNormal, SpinImagePressed;

        public event EventHandler SpinCount;
        protected virtual void OnSpinCount(EventArgs e)
        {
            //Invokes the delegates.
            if (SpinCount != null)
            {
                SpinCount(this, e);
            }
        }
    }

    class SpinnerUp : SpinnerBase
    {
        public SpinnerUp()
        {
            this.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            this.Image = Symerix.WinControls.Properties.Resources.spinup;
            this.SpinImageNormal = Symerix.WinControls.Properties.Resources.spinup;
            this.SpinImagePressed = Symerix.WinControls.Properties.Resources.spinup2;
            // The size is taken after Image is set, so the control matches the bitmap's pixel
            // size.
            this.Size = this.Image.Size;
        }
    }
}
