namespace Brimeto.AuthAPI
{
    /// <summary>
    /// What an app card shows, in the priority order GUIStatus checks it.
    /// </summary>
    public enum ApplicationGUIStatus
    {
        AppNeedsUpdate,
        FreeApp,
        Unlicensed,
        GetInTouch,
        Trial,
        Licensed
    }
}
