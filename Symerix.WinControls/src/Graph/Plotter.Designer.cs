namespace Symerix.WinControls.Graph
{
    partial class Plotter
    {
        private System.Windows.Forms.PictureBox BnPrevChannel;
		private System.Windows.Forms.PictureBox BnNextChannel;
        private System.Windows.Forms.PictureBox BnUpperYPlus;
        private System.Windows.Forms.PictureBox BnUpperYMinus;
        private System.Windows.Forms.HScrollBar plotterHScrollBar;
		
		private System.ComponentModel.IContainer components = null;
		
		#region Component Designer generated code
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.plotterHScrollBar = new System.Windows.Forms.HScrollBar();
			this.BnUpperYMinus = new System.Windows.Forms.PictureBox();
			this.BnUpperYPlus = new System.Windows.Forms.PictureBox();
			this.BnNextChannel = new System.Windows.Forms.PictureBox();
			this.BnPrevChannel = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// plotterHScrollBar
			// 
			this.plotterHScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.plotterHScrollBar.Location = new System.Drawing.Point(0, 148);
			this.plotterHScrollBar.Name = "plotterHScrollBar";
			this.plotterHScrollBar.Size = new System.Drawing.Size(171, 17);
			this.plotterHScrollBar.TabIndex = 1;
			this.plotterHScrollBar.ValueChanged += new System.EventHandler(this.plotterHScrollBar_ValueChanged);
			// 
			// BnUpperYMinus
			// 
			this.BnUpperYMinus.Image = global::Symerix.WinControls.Properties.Resources.mmcndmgr_30536;
			this.BnUpperYMinus.Location = new System.Drawing.Point(45, 28);
			this.BnUpperYMinus.Name = "BnUpperYMinus";
			this.BnUpperYMinus.Size = new System.Drawing.Size(17, 17);
			this.BnUpperYMinus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.BnUpperYMinus.Click += new System.EventHandler(this.BnUpperYMinus_Click);
			// 
			// BnUpperYPlus
			// 
			this.BnUpperYPlus.Image = global::Symerix.WinControls.Properties.Resources.mmcndmgr_30503;
			this.BnUpperYPlus.Location = new System.Drawing.Point(23, 28);
			this.BnUpperYPlus.Name = "BnUpperYPlus";
			this.BnUpperYPlus.Size = new System.Drawing.Size(17, 17);
			this.BnUpperYPlus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.BnUpperYPlus.Click += new System.EventHandler(this.BnUpperYPlus_Click);
            // 
            // BnNextChannel
            // 
            this.BnNextChannel.Image = global::Symerix.WinControls.Properties.Resources.mmcndmgr_30529b;
            this.BnNextChannel.Location = new System.Drawing.Point(45, 6);
            this.BnNextChannel.Name = "BnNextChannel";
            this.BnNextChannel.Size = new System.Drawing.Size(17, 17);
            this.BnNextChannel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.BnNextChannel.Click += new System.EventHandler(this.BnNextChannel_Click);
            // 
            // BnPrevChannel
            // 
            this.BnPrevChannel.Image = global::Symerix.WinControls.Properties.Resources.mmcndmgr_30529a;
            this.BnPrevChannel.Location = new System.Drawing.Point(23, 6);
            this.BnPrevChannel.Name = "BnPrevChannel";
            this.BnPrevChannel.Size = new System.Drawing.Size(17, 17);
            this.BnPrevChannel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.BnPrevChannel.Click += new System.EventHandler(this.BnPrevChannel_Click);
			// 
			// Plotter
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.BnUpperYMinus);
            this.Controls.Add(this.BnUpperYPlus);
            this.Controls.Add(this.BnNextChannel);
            this.Controls.Add(this.BnPrevChannel);
            this.Controls.Add(this.plotterHScrollBar);
            this.GraduationsX = 0;
            this.GraduationsY = 0;
            this.Name = "Plotter";
            this.Size = new System.Drawing.Size(171, 165);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Plotter_MouseMove);
            this.ResumeLayout(false);
		}
		#endregion
	}
}
