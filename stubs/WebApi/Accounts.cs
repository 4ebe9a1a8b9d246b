// Stand-in for the maker's account APIs: the app's client credentials (oauth/token, auth/access-tokens) and the
// user's account (auth/register, v2/auth/login, auth/password/email, v2/auth/logout, auth/logout). Clients are the
// ones the data file registers; accounts and tokens are kept while the server runs (and in its state file if any).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Dalvotra.WebApi
{
    public class Account
    {
        public string Name, Email, Phone, Password;
    }

    // Who holds a token: a client (Email and Scope null), a signed-in user (Email), or a guest with a Scope.
    public class Token
    {
        public string Client, Email, Scope;
    }

    public partial class WebApiServer
    {
        // By e-mail address in lower case.
        [Kept] public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        [Kept] public Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        // The e-mail addresses a password reset link went to, in order.
        [Kept] public List<string> PasswordResets = new List<string>();
        // The identity provider's access tokens and the e-mail each stands for (the social grant); none yet.
        [Kept] public Dictionary<string, string> Identities = new Dictionary<string, string>();

        Account AccountOf(string email) => email != null && Accounts.TryGetValue(email.ToLowerInvariant(), out var a) ? a : null;

        Token Holder(Request r) => r.Bearer != null && Tokens.TryGetValue(r.Bearer, out var t) ? t : null;

        bool IsClient(Token t) => t != null && t.Email == null && t.Scope == null;

        string Issue(Token t)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
            Tokens[token] = t;
            return token;
        }

        static Response Unauthenticated() => Json(401, new { message = "Unauthenticated." });

        static Response Invalid(string field, string message) =>
            Json(422, new { message, errors = new Dictionary<string, string[]> { [field] = new[] { message } } });

        static bool IsEmail(string s) => s != null && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        [Endpoint("POST", "/oauth/token")]
        Response OAuthToken(Request r)
        {
            var id = r["client_id"];
            if (!Data.GetProperty("clients").EnumerateArray().Any(c =>
                    c.GetProperty("client_id").GetString() == id && c.GetProperty("client_secret").GetString() == r["client_secret"]))
                return Json(401, new { error = "invalid_client", message = "Client authentication failed" });
            switch (r["grant_type"])
            {
                case "client_credentials":
                    return Json(200, new { token_type = "Bearer", expires_in = 31536000, access_token = Issue(new Token { Client = id }) });
                case "social":
                    if (r["provider"] != "togo" || r["access_token"] == null || !Identities.TryGetValue(r["access_token"], out var email))
                        return Json(401, new { error = "invalid_grant", message = "The identity token is not valid." });
                    return Json(200, new { token_type = "Bearer", expires_in = 31536000, access_token = Issue(new Token { Client = id, Email = email }) });
                default:
                    return Json(400, new { error = "unsupported_grant_type", message = "The authorization grant type is not supported." });
            }
        }

        // A guest token for one scope, asked for with the client's token.
        [Endpoint("POST", "/auth/access-tokens")]
        Response GuestToken(Request r)
        {
            var client = Holder(r);
            if (!IsClient(client))
                return Unauthenticated();
            if (string.IsNullOrEmpty(r["scope"]))
                return Invalid("scope", "The scope field is required.");
            return Json(201, new { token_type = "Bearer", scope = r["scope"], access_token = Issue(new Token { Client = client.Client, Scope = r["scope"] }) });
        }

        [Endpoint("POST", "/auth/register")]
        Response Register(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (string.IsNullOrWhiteSpace(r["name"]))
                return Invalid("name", "The name field is required.");
            if (!IsEmail(r["email"]))
                return Invalid("email", "The email must be a valid email address.");
            if (AccountOf(r["email"]) != null)
                return Invalid("email", "The email has already been taken.");
            if ((r["password"] ?? "").Length < 8)
                return Invalid("password", "The password must be at least 8 characters.");
            if (r["password"] != r["password_confirmation"])
                return Invalid("password", "The password confirmation does not match.");
            Accounts[r["email"].ToLowerInvariant()] = new Account { Name = r["name"], Email = r["email"], Phone = r["phone"], Password = r["password"] };
            return Json(201, new { message = "Account created.", user = new { name = r["name"], email = r["email"], phone = r["phone"] } });
        }

        // Signs a user in (asked with the client's token); the reply's token is the user's for later calls.
        [Endpoint("POST", "/v2/auth/login")]
        Response Login(Request r)
        {
            var client = Holder(r);
            if (!IsClient(client))
                return Unauthenticated();
            if (string.IsNullOrEmpty(r["email"]))
                return Invalid("email", "The email field is required.");
            if (string.IsNullOrEmpty(r["password"]))
                return Invalid("password", "The password field is required.");
            var account = AccountOf(r["email"]);
            if (account == null || account.Password != r["password"])
                return Json(401, new { message = "These credentials do not match our records.", type = "error" });
            return Json(200, new { access_token = Issue(new Token { Client = client.Client, Email = account.Email }), type = "Bearer", message = "Signed in." });
        }

        [Endpoint("POST", "/auth/password/email")]
        Response ForgotPassword(Request r)
        {
            if (Holder(r) == null)
                return Unauthenticated();
            if (!IsEmail(r["email"]))
                return Invalid("email", "The email must be a valid email address.");
            if (AccountOf(r["email"]) == null)
                return Invalid("email", "We can't find a user with that email address.");
            PasswordResets.Add(AccountOf(r["email"]).Email);
            return Json(200, new { message = "We have emailed your password reset link!" });
        }

        // Ends the session of the user's token.
        [Endpoint("GET", "/v2/auth/logout")]
        [Endpoint("GET", "/auth/logout")]
        Response Logout(Request r)
        {
            if (Holder(r)?.Email == null)
                return Unauthenticated();
            Tokens.Remove(r.Bearer);
            return Json(200, new { message = "Signed out." });
        }
    }
}
