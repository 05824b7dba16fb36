/*
 * The dialog holds a slider from 0 to WaveSound.MAX_VOLUME. The caller sets Volume before showing
 * it and reads Volume back after OK. While the dialog is open, every slider move and every press
 * of the test button raises PlaySoundTest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FXMS
{
	/// <summary>
	/// ボリューム設定のダイアログです。スライダーを動かすかテストを押すと選んだ音量でクリック音を鳴らし、
	/// OK で閉じたときだけ DialogResult.OK を返します。
	/// </summary>
	public class VolumeForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TrackBar trackBar;
		public event PlaySoundTestEventHandler PlaySoundTest;

		public VolumeForm()
		{
			this.trackBar = new System.Windows.Forms.TrackBar();
			this.trackBar.Maximum = WaveSound.MAX_VOLUME;
			this.trackBar.SetBounds(8, 8, 232, 45);
			// Scroll shares the test button's handler, so each step of the slider is heard at once
			// at its new level.
			this.trackBar.Scroll += new EventHandler(buttonTest_Click);
			Button buttonTest = new Button();
			buttonTest.Text = "テスト(&T)";
			buttonTest.SetBounds(8, 60, 72, 24);
			buttonTest.Click += new EventHandler(buttonTest_Click);
			Button buttonOk = new Button();
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.SetBounds(88, 60, 72, 24);
			Button buttonCancel = new Button();
			buttonCancel.Text = "キャンセル";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(168, 60, 72, 24);
			this.Controls.AddRange(new Control[] { this.trackBar, buttonTest, buttonOk, buttonCancel });
			this.AcceptButton = buttonOk;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(248, 92);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "ボリューム設定";
		}

		public byte Volume
		{
			get
			{
				// The slider's Maximum is MAX_VOLUME, so Value always fits a byte.
				return (byte)this.trackBar.Value;
			}
			set
			{
				// A value above MAX_VOLUME makes TrackBar throw ArgumentOutOfRangeException.
				this.trackBar.Value = value;
			}
		}

		private void buttonTest_Click(object sender, EventArgs e)
		{
			if(PlaySoundTest != null)
			{
				// The event carries no level, so a handler must read Volume from this form.
				PlaySoundTest();
			}
		}
	}
}
