/// <summary>
/// Callback type that takes one string message and returns nothing.
/// </summary>
public delegate void StringActionHandler(string message);
