using System;

public partial class PowerMessageHandler
{
	// Raised with the kind of session end that a window message announces.
	public event ShutdownSettingHandler SessionEnding;
}
