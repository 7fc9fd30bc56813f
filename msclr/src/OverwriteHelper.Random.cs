using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

public partial class OverwriteHelper {
    private static readonly RandomNumberGenerator random = new RNGCryptoServiceProvider();

    /// <summary>
    /// Fills size bytes at buffMem with cryptographically random data.
    /// </summary>
    private static unsafe void FillRandom(byte* buffMem, int size) {
        byte[] bytes = new byte[size];
        random.GetBytes(bytes);
        Marshal.Copy(bytes, 0, (IntPtr) buffMem, size);
    }
}
