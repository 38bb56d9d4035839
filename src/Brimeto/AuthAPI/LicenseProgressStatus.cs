namespace Brimeto.AuthAPI
{
    /// <summary>
    /// How the days left are shown: a call to get in touch, a number, or a circle slice.
    /// </summary>
    public enum LicenseProgressStatus
    {
        GetInTouch,
        UseNumber,
        Slice
    }
}
