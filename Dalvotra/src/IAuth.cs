/*
 * Contract that returns a tokenResponse from id and secret, from those plus an identity token, or
 * from a scope alone.
 */
namespace Dalvotra
{
    public interface IAuth
    {
        tokenResponse auth(string id, string secret);
        tokenResponse identityAuth(string id, string secret, string identityToken);
        tokenResponse getGuestToken(string scope);
    }
}
