/*
 * Defines two serializable exception types, each with the usual three constructors passing message
 * and inner exception to Exception.
 */
using System;
using Microsoft.Win32;

[Serializable]
public class WDException : Exception {
	public WDException() {}
	public WDException(string message) : base(message) {}
	public WDException(string message, Exception innerException) : base(message, innerException) {}
}

/// <summary>
/// Derives from Exception directly rather than WDException, so a handler catching WDException does
/// not catch this one.
/// </summary>
[Serializable]
public class WDStopException : Exception {
	public WDStopException() {}
	public WDStopException(string message) : base(message) {}
	public WDStopException(string message, Exception innerException) : base(message, innerException) {}
}
