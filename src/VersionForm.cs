/*
 * Builds a fixed-size About dialog that shows the program's name and the version of the assembly
 * it runs from. Its single OK button serves as both the accept and the cancel button.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

[assembly: AssemblyVersion("1.0.0.0")]

namespace FXMS
{
	/// <summary>
	/// バージョン情報のダイアログです。
	/// </summary>
	public class VersionForm : System.Windows.Forms.Form
	{
		public VersionForm()
		{
			Label label = new Label();
			// The version is the executing assembly's AssemblyVersion, declared above as 1.0.0.0.
			// The \n puts it on the label's second line, within the 40-pixel height.
			label.Text = "FX-マイコン シミュレータ\nバージョン " + Assembly.GetExecutingAssembly().GetName().Version;
			label.SetBounds(12, 12, 224, 40);
			Button buttonOk = new Button();
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.SetBounds(164, 60, 72, 24);
			this.Controls.AddRange(new Control[] { label, buttonOk });
			this.AcceptButton = buttonOk;
			// Enter and Escape both press OK, so the dialog can only ever close with
			// DialogResult.OK.
			this.CancelButton = buttonOk;
			this.ClientSize = new Size(248, 92);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "バージョン情報";
		}
	}
}
