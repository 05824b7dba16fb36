/*
 * Builds a clickable shape from a mask bitmap: every black pixel becomes part of a Region,
 * assembled row by row from one-pixel-high rectangles that each cover a run of black pixels.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

namespace FXMS
{
	public class Utility
	{
        /// <summary>
        /// マスクイメージからリージョンを作成します。
        /// 一部で重複しているため、使用しないで下さい。
        /// </summary>
		public static unsafe Region GetMaskRegion(Bitmap mask, int offsetX, int offsetY)
		{
			MemoryStream bmp = new MemoryStream();
			mask.Save(bmp, ImageFormat.Bmp);
			GraphicsPath path = new GraphicsPath();
			fixed(byte * pb = &bmp.GetBuffer()[0])
			{
				// Pixel data follows the 14-byte file header and the 40-byte info header; each
				// pixel is read as three bytes, blue, green, red.
				byte * ptr = pb + sizeof(Win32.BITMAPFILEHEADER) + sizeof(Win32.BITMAPINFOHEADER);
				// Rows are padded to a multiple of 4 bytes: width 5 gives 15 bytes, fill 1, so jmp
				// is 16.
				int fill = (mask.Width * 3 % 4) != 0 ? 4 - (mask.Width * 3 % 4) : 0;
				int jmp = mask.Width * 3 + fill;
				Rectangle r = new Rectangle(0, 0, 1, 1);
				for(int y = 0; y < mask.Height; y++)
				{
					// BMP rows are stored bottom-up, so the first row read is the image's last
					// line.
					r.Y = mask.Height - y - 1 + offsetY;
					byte * b = ptr;
					byte * g = b + 1;
					byte * r0 = g + 1;
					bool regioned = false;
					int start = 0;
					int x = 0;
					for(; x < mask.Width; x++)
					{
						if(*b == 0x00 && *g == 0x00 && *r0 == 0x00)
						{
							if(!regioned)
							{
								regioned = true;
								start = x;
							}
						}
						else
						{
							if(regioned)
							{
								regioned = false;
								r.X = start + offsetX;
								r.Width = x - start;
								path.AddRectangle(r);
							}
						}
						b = b + 3;
						r0 = r0 + 3;
						g = g + 3;
					}
					if(regioned)
					{
						r.X = start + offsetX;
						r.Width = x - start;
						path.AddRectangle(r);
					}
					ptr = ptr + jmp;
				}
			}
			return new Region(path);
		}

        /// <summary>
        /// マスクイメージからリージョンを作成します。
        /// 一部で重複しているため、使用しないで下さい。
        /// </summary>
		public static Region GetMaskRegion(Bitmap mask)
		{
			return GetMaskRegion(mask, 0, 0);
		}
	}
}
