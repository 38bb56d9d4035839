namespace Brimeto.Controls
{
    /// <summary>
    /// Handed to a ProgressModel by its creator; the library itself calls none of its members.
    /// </summary>
    public class LeaseManager
    {
    }
}
