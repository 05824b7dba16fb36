/*
 * A two-state LED picture box: the first instance loads the on and off bitmaps from the assembly's
 * resources into static fields that every later instance shares, and On swaps which of the two is
 * shown.
 */
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

namespace FXMS
{
	public class BinLed : PictureBox
	{
		private static ResourceManager resourceManager;
        private static Bitmap offImage;
        private static Bitmap onImage;
		private static bool initialized = false;
		private bool on;

		public BinLed()
		{
			if(!initialized)
			{
				resourceManager = new ResourceManager("FXMS", Assembly.GetExecutingAssembly());
                offImage = (Bitmap)resourceManager.GetObject("LedOff");
                onImage = (Bitmap)resourceManager.GetObject("LedOn");
				initialized = true;
			}
			this.Image = offImage;
		}

		public bool On
		{
			get
			{
				return this.on;
			}
			set
			{
				this.on = value;
                this.Image = on ? onImage : offImage;
			}
		}
	}
}
