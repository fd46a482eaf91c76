// Stand-in for the Dravinor backend: accounts (U1-U7): sign-up, login, password reset, profile and picture.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class UserRoutes
    {
        private const string ShortPassword = "Password did not conform with policy: Password not long enough";

        public static void Map(Api api)
        {
            api.Map("POST", "users/sign-up", SignUp, auth: false);
            api.Map("POST", "users/login", LogIn, auth: false);
            api.Map("POST", "users/reset-password", ResetPassword, auth: false);
            api.Map("POST", "users/confirm-password", ConfirmPassword, auth: false);
            api.Map("GET", "users", c => Call.Ok("data", c.Shapes.User(c.User)));
            api.Map("PATCH", "users", Update);
            api.Map("POST", "users/thumbnail", c => Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) }));
        }

        private static JToken SignUp(Call c)
        {
            var email = FreeEmail(c);
            var password = c.Str("password");
            if (string.IsNullOrEmpty(password) || password.Length < 8) throw new ApiError(400, ShortPassword);
            var first = c.Str("first_name") ?? "";
            var last = c.Str("last_name") ?? "";
            var display = c.Str("display_name");
            if (string.IsNullOrWhiteSpace(display)) display = $"{first} {last}".Trim();
            if (string.IsNullOrWhiteSpace(display)) display = email.Split('@')[0];
            var account = new Account
            {
                Email = email, Password = password, DisplayName = display, FirstName = first, LastName = last,
                Institution = c.Str("institution") ?? "", ProfessionalTitle = c.Str("professional_title") ?? "", ConfirmCode = Store.Code(),
            };
            var ws = new Workspace { Name = $"{display}'s workspace" };
            ws.SetRole(account.Id, "owner");
            account.PersonalWorkspaceId = ws.Id;
            c.Store.Accounts.Add(account);
            // Listed before the shared workspace, so a user's own workspace comes first.
            c.Store.Workspaces.Insert(c.Store.Workspaces.IndexOf(c.Store.Repository), ws);
            c.Store.Repository.SetRole(account.Id, "member");
            c.Store.Console.Print($"Sign-up confirmation code for {email}: {account.ConfirmCode}");
            return Call.Ok("data", new JObject { ["user_id"] = account.Id, ["email"] = email },
                $"User registered. A confirmation code has been sent to {email}.");
        }

        private static JToken LogIn(Call c)
        {
            var account = c.Store.AccountByEmail(c.Str("email"));
            if (account == null || account.Password != c.Str("password")) throw new ApiError(401, "Incorrect username or password.");
            account.LastLoginAt = Store.Now();
            var token = Store.Token();
            var session = new Session { UserId = account.Id, RefreshToken = Store.Token(), ExpiresAt = DateTime.UtcNow + c.Store.TokenLifetime };
            c.Store.Sessions[token] = session;
            c.User = account;
            return Call.Ok("data", new JObject
            {
                ["user"] = c.Shapes.User(account), ["access_token"] = token, ["refresh_token"] = session.RefreshToken,
                ["expires_in"] = (long)c.Store.TokenLifetime.TotalSeconds, ["token_type"] = "Bearer",
            }, $"Welcome, {account.DisplayName}!");
        }

        private static JToken ResetPassword(Call c)
        {
            var account = c.Store.AccountByEmail(c.Str("email")) ?? throw new ApiError(404, "No account is registered with this email address.");
            account.ResetCode = Store.Code();
            c.Store.Console.Print($"Password reset code for {account.Email}: {account.ResetCode}");
            return Call.Ok(null, null, $"A password reset code has been sent to {account.Email}.");
        }

        private static JToken ConfirmPassword(Call c)
        {
            var account = c.Store.AccountByEmail(c.Str("email")) ?? throw new ApiError(404, "No account is registered with this email address.");
            if (account.ResetCode == null || c.Str("code")?.Trim() != account.ResetCode)
                throw new ApiError(400, "Invalid verification code provided, please try again.");
            var password = c.Str("password");
            if (string.IsNullOrEmpty(password) || password.Length < 8) throw new ApiError(400, ShortPassword);
            account.Password = password;
            account.ResetCode = null;
            account.Touch();
            return Call.Ok(null, null, "Password has been reset.");
        }

        /// <summary>The request's e-mail, checked for its form and that no account has it yet.</summary>
        private static string FreeEmail(Call c)
        {
            var email = c.Str("email")?.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains('@') || email.StartsWith("@") || email.EndsWith("@"))
                throw new ApiError(400, "Invalid email address format.");
            if (c.Store.AccountByEmail(email) != null) throw new ApiError(409, "An account with the given email already exists.");
            return email;
        }

        private static JToken Update(Call c)
        {
            var a = c.User;
            if (c.Has("display_name")) a.DisplayName = c.Str("display_name") ?? "";
            if (c.Has("email")) a.Email = FreeEmail(c);
            if (c.Has("first_name")) a.FirstName = c.Str("first_name") ?? "";
            if (c.Has("last_name")) a.LastName = c.Str("last_name") ?? "";
            if (c.Has("institution")) a.Institution = c.Str("institution") ?? "";
            if (c.Has("professional_title")) a.ProfessionalTitle = c.Str("professional_title") ?? "";
            a.ThumbnailFileId = c.ThumbnailLink("thumbnail", c.ThumbnailLink("thumbnail_file", a.ThumbnailFileId));
            a.Touch();
            return Call.Ok("data", c.Shapes.User(a), "User updated.");
        }
    }
}
