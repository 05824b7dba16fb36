/*
 * Win32 structures, constants and native imports for bitmap parsing, keyboard handling, waveform
 * audio output through winmm and global memory through kernel32. Field order and types in each
 * struct must match the native layout, since they are measured with sizeof or passed by reference
 * to native calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FXMS
{
	public class Win32
	{
		//bitmap
        public struct BITMAPINFOHEADER
        {
            /// <summary>
            /// These eleven fields give the struct 40 bytes with no padding, the size GetMaskRegion
            /// skips after the file header.
            /// </summary>
            public uint biSize;
            public int biWidth;
            public int biHeight;
			public ushort biPlanes;
            public ushort biBitCount;
			public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }
        /// <summary>
        /// GetMaskRegion adds sizeof this struct and sizeof BITMAPINFOHEADER to find the pixel
        /// data, so the field types and order here decide that offset. Packed to 2 bytes, as in
        /// the file, it is 14 bytes long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct BITMAPFILEHEADER
		{
			public ushort bfType;
			public uint   bfSize;
			public ushort bfReserved1;
			public ushort bfReserved2;
			public uint   bfOffBits;
		}

		//keyboard
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		/// <summary>
		/// These map the numeric keypad's add and subtract keys.
		/// </summary>
		public const Keys Plus = Keys.Add;      // [+] key
		public const Keys Minus = Keys.Subtract;   // [-] key

		//function open
		public const uint CALLBACK_EVENT = 0x00050000;    /* dwCallback is an EVENT handle */
        /// <summary>
        /// Callback kinds for the fdwOpen argument of waveOutOpen; CALLBACK_FUNCTION goes with a
        /// waveOutProcDelegate callback.
        /// </summary>
        public const uint CALLBACK_FUNCTION = 0x00030000; /* dwCallback is a FARPROC */
        public const uint CALLBACK_NULL = 0x00000000;     /* no callback */
        public const uint CALLBACK_THREAD = 0x00020000;    /* dwCallback is a THREAD handle */
        public const uint CALLBACK_WINDOW = 0x00010000;   /* dwCallback is a HWND */
		//wave open
		public const uint WAVE_ALLOWSYNC = 0x0002;
		public const uint WAVE_FORMAT_DIRECT = 0x0008;
		public const uint WAVE_FORMAT_QUERY = 0x0001;
		public const uint WAVE_MAPPED = 0x0004;
		public const uint WAVE_MAPPER = 0xFFFFFFFF;
		public static ushort WAVE_FORMAT_PCM = 1;
        /// <summary>
        /// Describes the sample format to waveOutOpen; for PCM, nBlockAlign is channels times bytes
        /// per sample and nAvgBytesPerSec is that times the sample rate.
        /// </summary>
        public struct WAVEFORMATEX
        {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
        }
        /// <summary>
        /// One buffer of samples for waveOutWrite; it is prepared before writing and unprepared
        /// once the device has finished with it.
        /// </summary>
        public struct WAVEHDR
		{
            public IntPtr lpData;
            public uint dwBufferLength;
            public uint dwBytesRecorded;
            public uint dwUser;
            public uint dwFlags;
            public uint dwLoops;
            public uint lpNext;
            public uint reserved;
		}
        /// <summary>
        /// Messages the waveOut callback receives in uMsg; MM_WOM_DONE arrives when a written
        /// buffer has finished playing.
        /// </summary>
        public const uint MM_WOM_OPEN = 0x3BB;
		public const uint MM_WOM_CLOSE = 0x3BC;
		public const uint MM_WOM_DONE = 0x3BD;
        /// <summary>
        /// A delegate passed to waveOutOpen must stay referenced while the device is open, or the
        /// runtime may collect it while native code still calls it.
        /// </summary>
        public delegate void waveOutProcDelegate(uint hwo,
            uint uMsg, uint dwInstance, uint dwParam1, uint dwParam2);

		//dll
		[DllImport("winmm.dll")]
		public static extern uint waveOutOpen(out uint phwo, uint uDeviceID, ref WAVEFORMATEX pwfx, waveOutProcDelegate dwCallback
				, uint dwCallbackInstance, uint fdwOpen);

		[DllImport("winmm.dll")]
        public static extern uint waveOutPrepareHeader(uint hwo, ref WAVEHDR pwh, uint cbwh);

		[DllImport("winmm.dll")]
        public static extern uint waveOutWrite(uint hwo, ref WAVEHDR pwh, uint cbwh);

		[DllImport("winmm.dll")]
        public static extern uint waveOutUnprepareHeader(uint hwo, ref WAVEHDR pwh, uint cbwh);

		[DllImport("winmm.dll")]
        public static extern uint waveOutReset(uint hwo);

		[DllImport("winmm.dll")]
        public static extern uint waveOutClose(uint hwo);

		//kernel
		public const uint GMEM_FIXED = 0x0000;
        public const uint GMEM_MOVEABLE = 0x0002;
        public const uint GMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// GHND is 0x42, a zeroed movable block that needs GlobalLock to get a pointer; GPTR is
        /// 0x40, a zeroed fixed block whose handle is already its address.
        /// </summary>
        public const uint GHND = (GMEM_MOVEABLE | GMEM_ZEROINIT);
        public const uint GPTR = (GMEM_FIXED | GMEM_ZEROINIT);

		[DllImport("kernel32.dll")]
        public static extern IntPtr GlobalAlloc(uint uFlags, uint dwBytes);

		[DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
        public static extern uint GlobalFree(IntPtr hMem);
	}
}
