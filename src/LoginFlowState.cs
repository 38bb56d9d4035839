namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// The login step shown: each step panel's Tag holds one of these.
    /// </summary>
    public enum LoginFlowState
    {
        Processing,
        Email,
        Token,
        Finished
    }
}
