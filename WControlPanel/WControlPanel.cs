using System;
using EVVELOR;

/// <summary>
/// The control panel: brings this session's open panel to the front, or opens ControlPanelForm on
/// the status the service gives it.
/// </summary>
public class WControlPanel
{
    [STAThread]
    public static void Main(string[] args)
    {
        ClientService.Instance.Initialize(args);
        if (ClientService.Instance.RaiseRunningControlPanel() != WelbeTix.OK)
        {
            ClientService.Instance.Run(new ControlPanelForm(new ServiceContext()));
        }
        ClientService.Instance.Deinitialize();
    }
}
