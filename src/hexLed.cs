/*
 * A picture box showing one hex digit: the first instance loads sixteen digit bitmaps, named by
 * each digit's hex form, plus a blank one, into static fields that all instances share.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace FXMS
{
	public class HexLed : PictureBox
	{
		private static ResourceManager resourceManager;
        private static Bitmap[] hexImage = new Bitmap[16];
        private static Bitmap offImage;
		private static bool initialized = false;
		private byte data;
		private bool on;

		public HexLed()
		{
			if(!initialized)
			{
				resourceManager = new ResourceManager("FXMS", Assembly.GetExecutingAssembly());
				for(int i = 0; i < hexImage.Length; i++)
				{
					hexImage[i] = (Bitmap)resourceManager.GetObject("Num" + i.ToString("X"));
				}
                offImage = (Bitmap)resourceManager.GetObject("NumOff");
				initialized = true;
			}
			this.Image = offImage;
		}

		public byte Data
		{
			get
			{
				return this.data;
			}
			set
			{
				// Masks to 0..15 so the value always indexes hexImage; the digit image is shown at
				// once, whatever On holds.
				this.data = (byte)(value & 0xF);
				this.Image = hexImage[data];
			}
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
				if(on)
				{
					this.Image = hexImage[data];
				}
				else
				{
					this.Image = offImage;
				}
			}
		}
	}
}
