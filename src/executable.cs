/*
 * Defines the key-driven program interface and a monitor that edits memory through it. Executable
 * holds the shared memory and a current address limited to 7 bits, and talks to the host only
 * through events, each raised only when something has subscribed. Monitor treats the last two hex
 * keys as a two-digit buffer: ADR SET turns them into an address, INCR stores the newest digit
 * there and steps on, and RUN hands that digit to ChangeRunMode.
 */
using System;

namespace FXMS
{
	public abstract class Executable
	{
		protected Memory memory;
		protected byte address;

		public Executable(Memory memory)
		{
			this.memory = memory;
		}

		protected byte Address
		{
			set
			{
				// Only the low 7 bits are kept, so the address runs 0x00 to 0x7F and wraps:
				// incrementing 0x7F stores 0x80 & 0x7F, which is 0.
				this.address = (byte)(value & 0x7F);
			}
			get
			{
				return this.address;
			}
		}

		public abstract void Start(byte runMode);
		public abstract void Stop();
		public abstract void HexKeyDown(byte keyCode);
		public abstract void ResetKeyDown();
		public abstract void RunKeyDown();
		public abstract void IncrKeyDown();
		public abstract void AdrSetKeyDown();

		//event
		public event UpdateBinLedEventHandler UpdateBinLed;
		public event UpdateHexLedEventHandler UpdateHexLed;
		public event UpdateWatchEventHandler UpdateWatch;
		public event GetKeyMapEventHandler GetKeyMap;
		public event PlaySoundEventHandler PlaySound;
		public event PlayToneEventHandler PlayTone;
		public event StopToneEventHandler StopTone;
		public event ExitProgramEventHandler ExitProgram;

		
		protected void UpdateBinLedEvent(byte data, bool show)
		{
			if(UpdateBinLed != null)
			{
				UpdateBinLed(data, show);
			}
		}

		protected void UpdateHexLedEvent(byte data, bool show)
		{
			if(UpdateHexLed != null)
			{
				UpdateHexLed(data, show);
			}
		}

		protected void UpdateWatchEvent(bool enable)
		{
			if(UpdateWatch != null)
			{
				UpdateWatch(enable);
			}
		}

		protected ushort GetKeyMapEvent()
		{
			if(GetKeyMap != null)
			{
				return GetKeyMap();
			}
			// Returned when nothing has subscribed to GetKeyMap.
			return 0;
		}

		protected void PlaySoundEvent(WaveSound.Type type)
		{
			if(PlaySound != null)
			{
				PlaySound(type);
			}
		}

		protected void PlayToneEvent(byte tone)
		{
			if(PlayTone != null)
			{
				PlayTone(tone);
			}
		}

		protected void StopToneEvent()
		{
			if(StopTone != null)
			{
				StopTone();
			}
		}

		protected void ExitProgramEvent()
		{
			if(ExitProgram != null)
			{
				ExitProgram();
			}
		}

		protected delegate void ProgramDelegate();
	}

	public class Monitor : Executable
	{
		private byte keyBuffer1;
		private byte keyBuffer2;

		//event
		public event ChangeRunModeEventHandler ChangeRunMode;

		public Monitor(Memory memory) : base(memory)
		{
		}

		public override void Start(byte runMode)
		{
			Address = 0;
			keyBuffer1 = memory[this.Address];
			keyBuffer2 = 0;
			UpdateBinLedEvent(Address, true);
			UpdateHexLedEvent(keyBuffer1, true);
			UpdateWatchEvent(true);
		}

		public override void Stop()
		{
		}

		public override void HexKeyDown(byte keyCode)
		{
			// Shifts the previous digit up so the two buffers hold the last two keys; after Start,
			// INCR or ADR SET, keyBuffer1 holds the memory value, so a single key press followed
			// by ADR SET uses that value as the high digit.
			keyBuffer2 = keyBuffer1;
			keyBuffer1 = (byte)(keyCode & 0xF);
			UpdateHexLedEvent(keyBuffer1, true);
			PlaySoundEvent(WaveSound.Type.CLICK);
		}

		public override void ResetKeyDown()
		{
			this.Start(Controller.RUNMODE_MONITOR);
			PlaySoundEvent(WaveSound.Type.CLICK);
		}

		public override void RunKeyDown()
		{
			PlaySoundEvent(WaveSound.Type.CLICK);
			if(ChangeRunMode != null)
			{
				ChangeRunMode(keyBuffer1);
			}
		}

		public override void IncrKeyDown()
		{
			// Address++ writes at the old address, then the setter masks the new one.
			memory[Address++] = keyBuffer1;
			keyBuffer1 = this.memory[this.Address];
			UpdateBinLedEvent(Address, true);
			UpdateHexLedEvent(keyBuffer1, true);
			UpdateWatchEvent(true);
			PlaySoundEvent(WaveSound.Type.CLICK);
		}

		public override void AdrSetKeyDown()
		{
			// Keys 3 then A give (3 << 4) + 0xA = 0x3A; keys 9 then 0 give 0x90, which the setter
			// cuts to 0x10.
			Address = (byte)((keyBuffer2 << 4) + keyBuffer1);
			keyBuffer1 = this.memory[this.Address];
			UpdateBinLedEvent(Address, true);
			UpdateHexLedEvent(keyBuffer1, true);
			UpdateWatchEvent(true);
			PlaySoundEvent(WaveSound.Type.CLICK);
		}
	}
}
