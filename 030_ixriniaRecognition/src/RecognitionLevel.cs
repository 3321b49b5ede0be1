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
        GraphicalOnly = 5,

	    // Names ixrinia.ApplicationContext (019) uses: Full/FullCache are the graphical levels, NoRecog/Text the emulator ones; Invalid (no level of its own) and SIDdocument are new values.
	    [System.ComponentModel.Browsable(false)] Full = Graphical,
	    [System.ComponentModel.Browsable(false)] FullCache = GraphicalOnly,
	    [System.ComponentModel.Browsable(false)] NoRecog = Emulator,
	    [System.ComponentModel.Browsable(false)] Text = EmulatorOnly,
	    Invalid = -2,
	    SIDdocument = 6,

	    // Start levels of the runtime client's -v switch (037 CommandLineParameters): Googly is the
	    // normal graphical run; the client-edit, new-terminal-size and robotic levels are values of
	    // their own, as are the two presentation-space levels 037's SessionViewModel checks.
	    [System.ComponentModel.Browsable(false)] Googly = Graphical,
	    Client = 7,
	    Noodle = 8,
	    Robotic = 9,
	    Presentation = 10,
	    ComparePresentationSpace = 11
	}
}
