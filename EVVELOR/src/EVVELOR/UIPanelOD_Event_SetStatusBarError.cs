namespace EVVELOR
{
    /// <summary>
    /// The options panel reports a validation error to the status bar of its form, and clears it.
    /// </summary>
    public delegate void UIPanelOD_Event_SetStatusBarError(string error);

    public delegate void UIPanelOD_Event_ClearStatusBarError();
}
