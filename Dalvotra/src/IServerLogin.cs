/*
 * Contract for a server login that returns a token, and for a forgot-password request.
 */
namespace Dalvotra
{
    public interface IServerLogin {
        tokenResponse ServerLogin(LoginServer serverLogin);
        RegisterUserErrorMsg ForgotPassword(LoginServer serverLogin);
    }
}
