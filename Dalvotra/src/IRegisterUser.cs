/*
 * Contract that registers a user and returns a RegisterUserErrorMsg result.
 */
namespace Dalvotra
{
    public interface IRegisterUser
    {
        RegisterUserErrorMsg RegisterUser(RegisterUser registerUser);
    }
}
