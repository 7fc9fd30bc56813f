/// <summary>
/// Told of a file that could not be moved away for removal; sid is the user it was removed for.
/// </summary>
public delegate WelbeTix FileLockedHandler(string path, string sid);
