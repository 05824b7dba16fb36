using System;
using System.Windows.Forms;

namespace FXMS {
	/// <summary>
	/// マルチスレッド実行関数の宣言
	/// </summary>
	public delegate void StopToneDelegate();
	/// <summary>
	/// StopToneDelegate and the five delegates below are used for cross-thread invocation. The game
	/// loops run on a thread-pool thread started with BeginInvoke, which is not the UI thread.
	/// </summary>
	public delegate void PlayToneDelegate(byte tone);
	public delegate void PlaySoundDelegate();
	public delegate void UpdateWatchDelegate(bool enable);
	public delegate void UpdateLedDelegate(byte data, bool show);
	public delegate void UpdateSoundLedDelegate(bool on);

	/// <summary>
	/// ChangeRunMode イベントハンドラ
	/// </summary>
	public delegate void ChangeRunModeEventHandler(byte runMode);

	/// <summary>
	/// PropertyChanged イベントハンドラ
	/// </summary>
	public delegate void PropertyChangedEventHandler();

	/// <summary>
	/// ExitProgram イベントハンドラ
	/// </summary>
	public delegate void ExitProgramEventHandler();

	/// <summary>
	/// PlayTone イベントハンドラ
	/// </summary>
	public delegate void PlayToneEventHandler(byte tone);

	/// <summary>
	/// StopTone イベントハンドラ
	/// </summary>
	public delegate void StopToneEventHandler();

	/// <summary>
	/// PlaySound イベントハンドラ
	/// </summary>
	public delegate void PlaySoundEventHandler(WaveSound.Type type);

	/// <summary>
	/// PlaySoundTest イベントハンドラ
	/// </summary>
	public delegate void PlaySoundTestEventHandler();

	/// <summary>
	/// Menu イベントハンドラ
	/// </summary>
	public delegate void MenuEventHandler();

	/// <summary>
	/// GetMenuState イベントハンドラ
	/// </summary>
	public delegate void GetMenuStateEventHandler(ref bool monitor, ref bool wave);

	/// <summary>
	/// UpdateWatch イベントハンドラ
	/// </summary>
	public delegate void UpdateWatchEventHandler(bool enable);

	/// <summary>
	/// UpdateBinLed イベントハンドラ
	/// </summary>
	public delegate void UpdateBinLedEventHandler(byte data, bool show);

	/// <summary>
	/// UpdateHexLed イベントハンドラ
	/// </summary>
	public delegate void UpdateHexLedEventHandler(byte data, bool show);

	/// <summary>
	/// MoveForm イベントハンドラ
	/// </summary>
	public delegate void MoveFormEventHandler(int deltaX, int deltaY);

	/// <summary>
	/// CommandKey イベントハンドラ
	/// </summary>
	public delegate void CommandKeyEventHandler();

	/// <summary>
	/// HexKey イベントハンドラ
	/// </summary>
	public delegate void HexKeyEventHandler(byte keyCode);

	/// <summary>
	/// GetKeyMap イベントハンドラ
	/// </summary>
	public delegate ushort GetKeyMapEventHandler();
}
