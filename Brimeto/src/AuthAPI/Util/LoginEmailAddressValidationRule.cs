/*
 * The same e-mail rule as its base, under a type name of its own.
 */
namespace Brimeto.AuthAPI.Util
{
    public class LoginEmailAddressValidationRule : GenericEmailAddressValidationRule
    {
    }
}
