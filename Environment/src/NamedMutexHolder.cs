using System;
using System.Threading;

/// <summary>
/// Holds a named mutex for the life of the program. For a single-instance program, a second
/// instance under the same name is refused.
/// </summary>
public class NamedMutexHolder
{
    private Mutex mutex;

    public NamedMutexHolder(string name, bool isSingleInstance)
    {
        bool createdNew;
        mutex = new Mutex(true, name, out createdNew);
        if (isSingleInstance && !createdNew)
        {
            throw new WDException("Another instance is already running: " + name);
        }
    }
}
