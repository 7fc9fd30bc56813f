using System;
using System.ServiceProcess;
using System.Threading;

/// <summary>
/// The client service: runs ClientCore as a Windows service when the service manager starts it,
/// and in console mode when started from a terminal, until Enter or Ctrl+C.
/// </summary>
public class WClientSvc : ServiceBase
{
    public WClientSvc()
    {
        ServiceName = "WindiskClient";
    }

    protected override void OnStart(string[] args)
    {
        ClientCore.Initialize(false, null);
    }

    protected override void OnStop()
    {
        ClientCore.Deinitialize();
    }

    public static void Main(string[] args)
    {
        // Mono never reports an interactive session, and its service host (mono-service) runs the
        // service class without calling Main, so under Mono Main always means a terminal.
        if (!Environment.UserInteractive && Type.GetType("Mono.Runtime") == null)
        {
            ServiceBase.Run(new WClientSvc());
            return;
        }
        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
            stop.Set();
        };
        ClientCore.Initialize(true, null);
        Console.WriteLine("WClientSvc is running. Press Enter or Ctrl+C to stop.");
        if (Console.ReadLine() == null)
        {
            stop.WaitOne();
        }
        ClientCore.Deinitialize();
        Console.WriteLine("WClientSvc stopped.");
    }
}
