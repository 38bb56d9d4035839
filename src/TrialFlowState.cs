namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// What the trial view shows for an app.
    /// </summary>
    public enum TrialFlowState
    {
        Processing,
        Active,
        Available,
        NotAvailable
    }
}
