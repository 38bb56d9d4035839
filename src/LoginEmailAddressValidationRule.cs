namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// The rule for the sign-in e-mail address.
    /// </summary>
    public class LoginEmailAddressValidationRule : GenericEmailAddressValidationRule
    {
    }
}
