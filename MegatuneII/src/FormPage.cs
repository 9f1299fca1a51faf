using System;
using System.Drawing;
using System.Windows.Forms;
using MegatuneII.Library;
using Symerix.PlcControls.Common;
using Symerix.PlcDrivers;

namespace MegatuneII
{
	/// <summary>
	/// What the three pages share: night colours, and the binding of the page's values while the
	/// controller is online, the way FormMain binds its own (DesignTags, AddUserTags/AssignControls,
	/// evUpdatedTagsEvent through BeginInvoke); closing lets the tags and the event go again.
	/// </summary>
	public class FormPage : System.Windows.Forms.Form
	{
		protected DesignTags PageDT = new DesignTags();
		protected MsLogger Logger = new MsLogger();
		private DesignTags.UIUpdateHelper uiHelper;
		private bool m_Bound = false;
		private bool UpdateFlag = false;
		private MainMenu mainMenu1;
		private MenuItem bnClose;

		public FormPage()
		{
			uiHelper = new DesignTags.UIUpdateHelper(new DesignTags.UIUpdateHelper.GetUpdatedPlcValueDelegate(UpdatePlcControls));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.bnClose = new System.Windows.Forms.MenuItem();
			this.mainMenu1.MenuItems.Add(this.bnClose);
			this.bnClose.Text = "Close";
			this.bnClose.Click += new System.EventHandler(this.bnClose_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Menu = this.mainMenu1;
			this.Load += new System.EventHandler(this.FormPage_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPage_Closing);
		}

		private PlcManager Plc
		{
			get { return Program.formMain.Plc; }
		}

		/// <summary>
		/// A caption at the left of row aRow and the value field at the right; returns the field.
		/// </summary>
		protected T AddRow<T>(int aRow, string aCaption, T aField) where T : Control
		{
			Label lCaption = new Label();
			lCaption.Text = aCaption;
			lCaption.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			lCaption.Location = new Point(4, 12 + aRow * 40);
			lCaption.Size = new Size(100, 20);
			aField.Font = new Font("Tahoma", 14F, FontStyle.Bold);
			aField.Text = "-";
			aField.Location = new Point(104, 4 + aRow * 40);
			aField.Size = new Size(132, 32);
			this.Controls.Add(lCaption);
			this.Controls.Add(aField);
			return aField;
		}

		/// <summary>
		/// The MsLogger item of aTag, whose Scale gives the value in engineering units.
		/// </summary>
		protected MsLogger.LogItem Item(string aTag)
		{
			return Logger.items.Find(delegate(MsLogger.LogItem aItem) { return aItem.Tag == aTag; });
		}

		/// <summary>
		/// Binds aLabel to the item's tag; it shows the scaled value followed by aUnit.
		/// </summary>
		protected void AddScaled(Label aLabel, string aTag, string aUnit)
		{
			MsLogger.LogItem lItem = Item(aTag);
			PageDT.Add(aLabel, lItem.Tag, delegate(Control aControl, DesignTags.WinPlcControlTag aPlcInfo)
			{
				double lValue = ToolUtil.Evaluate(lItem.Scale, "v1", aPlcInfo.ControlTags[0].PlcValueDouble, lItem.DecimalPlaces);
				aControl.Text = lValue.ToString() + aUnit;
			});
		}

		private void FormPage_Load(object sender, EventArgs e)
		{
			Program.formMain.SetNightColors(this);
			if (Plc.IsOnline)
			{
				Plc.AddUserTags(PageDT.GetUserTags());
				PageDT.AssignControls(Plc);
				Plc.evUpdatedTagsEvent += new EventHandler<PlcManager.UpdatedTagsEventArgs>(evUpdatePlcControlsEventHandler);
				m_Bound = true;
			}
		}

		private void FormPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_Bound)
			{
				Plc.evUpdatedTagsEvent -= new EventHandler<PlcManager.UpdatedTagsEventArgs>(evUpdatePlcControlsEventHandler);
				PageDT.RemoveControls(Plc);
				m_Bound = false;
			}
		}

		private void bnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private int UpdatePlcControls(PlcManager.UpdatedTagsEventArgs aUte)
		{
			UpdateFlag = true;
			try
			{
				PageDT.Refresh();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				UpdateFlag = false;
			}
			return 0;
		}

		/// <summary>
		/// Skips an update while the last one is still queued or being shown, as FormMain does.
		/// </summary>
		private void evUpdatePlcControlsEventHandler(object src, PlcManager.UpdatedTagsEventArgs aUte)
		{
			if (UpdateFlag || !m_Bound) return;
			UpdateFlag = true;
			this.BeginInvoke(uiHelper.delegate_UpdatedPlcValue, new object[] { aUte });
		}
	}
}
