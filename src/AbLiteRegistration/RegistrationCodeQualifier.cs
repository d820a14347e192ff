/*
 * Outcomes that a registration or activation-link request can report.
 */
namespace AbLiteRegistration
{
    public enum RegistrationCodeQualifier { Valid, Invalid, AlreadyRegistered, InvalidEmailAdress, NoInternetConnection }
}
