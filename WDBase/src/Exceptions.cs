using System;
using Microsoft.Win32;

[Serializable]
public class BrasaRo : Exception {
	public BrasaRo() {}
	public BrasaRo(string message) : base(message) {}
	public BrasaRo(string message, Exception innerException) : base(message, innerException) {}
}

/// <summary>
/// Derives from Exception, not BrasaRo, so catching BrasaRo never catches a stop request.
/// </summary>
[Serializable]
public class WDStopException : Exception {
	public WDStopException() {}
	public WDStopException(string message) : base(message) {}
	public WDStopException(string message, Exception innerException) : base(message, innerException) {}
}
