/// <summary>
/// The HKEY of the native layer, used only through pointers: a predefined root (HKEY_CURRENT_USER
/// and the like) or a handle that Module1 gave out for an open key.
/// </summary>
public struct NativeKeyHandle
{
    public int unused;
}
