/*
 * A push button drawn from bitmaps: the first instance loads up and down images and a mask into
 * statics that later instances share. The Region comes from the mask's black pixels, so clicks
 * outside that shape miss the button; left presses and ChangeDownImage swap the background image.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace FXMS
{
	public class PushButton : Button
	{
		private static ResourceManager resourceManager;
        private static Bitmap upImage;
        private static Bitmap downImage;
        private static Region maskRegion;
		private static bool initialized = false;

		public PushButton()
		{
			if (! initialized)
			{
				resourceManager = new ResourceManager("FXMS", Assembly.GetExecutingAssembly());
                upImage = (Bitmap)resourceManager.GetObject("ButtonU");
                downImage = (Bitmap)resourceManager.GetObject("ButtonD");
				maskRegion = Utility.GetMaskRegion((Bitmap)resourceManager.GetObject("ButtonM"));
				initialized = true;
			}
			// Not selectable, so the button never takes keyboard focus.
			SetStyle(ControlStyles.Selectable, false);
			this.BackgroundImage = upImage;
			this.Region = maskRegion;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only the left button changes the picture; other buttons still reach the base
			// handler.
			if((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				this.BackgroundImage = downImage;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				this.BackgroundImage = upImage;
			}
			base.OnMouseUp(e);
		}

		public void ChangeDownImage(bool down)
		{
			if(down)
			{
				this.BackgroundImage = downImage;
			}
			else
			{
				this.BackgroundImage = upImage;
			}
		}
	}
}
