/*
 * Hosts a PropertyGrid in a tool window that shows and edits the object passed to the constructor,
 * and raises PropertyChanged after each edit made in the grid.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FXMS
{
	public class WatchForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid;
		public event PropertyChangedEventHandler PropertyChanged;

		public WatchForm(Rectangle bounds, object items)
		{
			InitializeComponent();
			InitializeMyComponent(bounds);
			propertyGrid.SelectedObject = items;
		}

		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			this.propertyGrid.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(184, 320);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.Text = "propertyGrid";
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// WatchForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.AutoScale = false;
			this.ClientSize = new System.Drawing.Size(184, 318);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.propertyGrid});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "WatchForm";
			this.ShowInTaskbar = false;
			this.propertyGrid.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void InitializeMyComponent(Rectangle bounds)
		{
			// An X of int.MinValue keeps the default start position instead of using the given
			// bounds.
			if(bounds.X != int.MinValue)
			{
				this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				this.DesktopBounds = bounds;
			}
			propertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid_PropertyValueChanged);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is cancelled and the form only hides, so the same instance can be shown
			// again.
			e.Cancel = true;
			Hide();
		}

		private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged();
			}
		}

		public void UpdateWatch(bool enable)
		{
			propertyGrid.Enabled = enable;
			propertyGrid.Refresh();
		}
	}
}
