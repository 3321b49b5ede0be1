namespace ixrinia.Recognition
{
	/// <summary>
	/// Various settings for controlling recognition.
	/// </summary>
	public enum RecognitionLevel
	{
		/// <summary>
		/// Values are not contiguous (1 and 2 unused); Global is -1, so a zero default means
		/// Emulator, not Global.
		/// </summary>
		Global = -1,    						/*Combination of Emulator and Graphical levels. Includes level-independent settings.*/
		Emulator = 0,  							/*Emulator settings*/
		Graphical = 3,							/*Graphical settings*/
        EmulatorOnly = 4,
        GraphicalOnly = 5
	}
}
