/*
 * Contract for managing user registrations. It lists them, optionally paginated, and creates one.
 * It verifies, updates or deletes one addressed by a string identifier, and each call returns its
 * own response type.
 */
namespace Dalvotra.Interfaces
{
    public interface IUserRegistrations
    {
        UserRegistrationsArray GetUserRegistrations(bool isPaginated);
        UserRegistrations CreateUserRegistration(CreateUserRegistration userRegistration);
        VerifyURResponse VerifyUserRegistration(string identifier, VerifyUserRegistration userRegistration);
        UpdateAuthorizedResponse UpdateUserRegistration(string identifier, UpdateUserRegistration userRegistration);
        DeleteAuthorizedResponse DeleteUserRegistration(string identifier);
    }
}
