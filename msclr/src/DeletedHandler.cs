/// <summary>
/// Raised by WorkInstance.NotifyDeleted on every running instance.
/// </summary>
public delegate WelbeTix DeletedHandler();
