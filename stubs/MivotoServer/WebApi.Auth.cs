using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// Sign-in (the OAuth token endpoint, with one-time codes), the signed-in user, the team, and
    /// the devices a team that restricts them must permit.
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// Password grant (with onetime_token and enterprise_account when given) and refresh grant.
        /// A user with a one-time-code setting first gets 400 require_hotp/totp_onetime_token and a
        /// new code, written to .mivoto/onetime/&lt;login&gt; (where the mail or app would show it).
        /// A refresh revokes the tokens it replaces.
        /// </summary>
        [Route("POST", "/oauth/token", Anonymous = true)]
        private object PostOauthToken(Request r)
        {
            User user;
            switch (r.Str("grant_type"))
            {
                case "password":
                    var name = r.Str("username");
                    user = r.Data.Users.FirstOrDefault(u => u.Login == name || (u.Email != null && u.Email == name));
                    if (user == null || user.Password != r.Str("password"))
                        throw AuthError("invalid_grant", "The account or password is wrong.");
                    var team = r.Str("enterprise_account");
                    if (!string.IsNullOrEmpty(team) && team != (string)r.Data.Enterprise["account"])
                        throw AuthError("invalid_resource_owner", "No such team account for this user.");
                    if (user.Onetime != null)
                        CheckOnetimeCode(user, r.Str("onetime_token"));
                    break;
                case "refresh_token":
                    var given = r.Str("refresh_token") ?? "";
                    (string login, string access) issued;
                    lock (sync)
                        refreshTokens.TryGetValue(given, out issued);
                    user = issued.login == null ? null : r.Data.FindUser(issued.login);
                    if (user == null)
                        throw AuthError("invalid_grant", "The refresh token is invalid.");
                    CheckDevice(r, user);
                    lock (sync)
                    {
                        if (!refreshTokens.Remove(given))
                            throw AuthError("invalid_grant", "The refresh token is invalid.");
                        accessTokens.Remove(issued.access);
                    }
                    break;
                default:
                    throw AuthError("unsupported_grant_type", "Only password and refresh_token grants.");
            }
            var access = NewSecret();
            var refresh = NewSecret();
            lock (sync)
            {
                accessTokens[access] = new Token { Login = user.Login, Expires = DateTime.UtcNow.AddSeconds(r.Data.TokenLifetime) };
                refreshTokens[refresh] = (user.Login, access);
            }
            return new { access_token = access, token_type = "bearer", expires_in = r.Data.TokenLifetime, refresh_token = refresh, login = user.Login };
        }

        private static ApiError AuthError(string error, string description) =>
            new ApiError(400, new { error, error_description = description });

        private void CheckOnetimeCode(User user, string code)
        {
            var file = StateFile("onetime", user.Login);
            lock (sync)
            {
                if (string.IsNullOrEmpty(code))
                {
                    using (var rng = RandomNumberGenerator.Create())
                    {
                        var b = new byte[4];
                        rng.GetBytes(b);
                        // In this stub the six-digit code is random and only written to this file,
                        // even for a "totp" user, whereas a TOTP code (RFC 6238) is worked out by
                        // the user's app from a shared secret and the current time.
                        File.WriteAllText(file, (BitConverter.ToUInt32(b, 0) % 1000000).ToString("000000"));
                    }
                    throw AuthError("require_" + user.Onetime + "_onetime_token", "A one-time code is needed.");
                }
                if (!File.Exists(file) || File.ReadAllText(file).Trim() != code)
                    throw AuthError("invalid_onetime_token", "The one-time code is wrong.");
                File.Delete(file);
            }
        }

        [Route("GET", "/users/me")]
        private object GetUsersMe(Request r)
        {
            var u = r.User;
            var e = r.Data.Enterprise;
            var projects = ProjectsOf(r).Select(p => VolumeJson(r, p)).ToArray();
            var teams = e["id"] == null ? new JObject[0] : new[] { new JObject { ["id"] = e["id"], ["name"] = e["name"], ["domain"] = e["domain"], ["account"] = e["account"] } };
            return new
            {
                id = u.Id, login = u.Login, email = u.Email, name = u.Name, role = u.Role,
                group_id = u.GroupId, avatar_url = MemberJson(r, u)["avatar_url"],
                enterprises = new { total_count = teams.Length, entries = teams },
                volumes = new { total_count = projects.Length, entries = projects },
            };
        }

        /// <summary>
        /// The user's team, its afps_url naming this server's AFP part when it has one.
        /// </summary>
        [Route("GET", "/enterprises/{id}")]
        private object GetEnterprise(Request r)
        {
            var e = (JObject)r.Data.Enterprise.DeepClone();
            if ((string)e["id"] != r.Params["id"])
                throw new ApiError(404, new { error = "not_found", message = "No such team." });
            if (afpPort > 0)
                e["afps_url"] = $"afp://127.0.0.1:{afpPort}";
            return e;
        }

        /// <summary>
        /// Requests access for this device: a new digest, waiting for the team's permission. An
        /// administrator permits it by setting its permitted_at in .mivoto/devices.json.
        /// </summary>
        [Route("POST", "/users/devices", AnyDevice = true)]
        private object PostUsersDevices(Request r)
        {
            var uuid = r.Str("uuid");
            lock (sync)
            {
                var devices = Devices();
                if (!string.IsNullOrEmpty(uuid) && devices.Any(d => (string)d["uuid"] == uuid && (string)d["user_id"] != r.User.Id))
                    throw new ApiError(400, new { error = "bad_request", code = "same_uuid_exists_in_enterprise" });
                var device = new JObject
                {
                    ["user_id"] = r.User.Id, ["digest"] = NewSecret(), ["description"] = r.Body["description"],
                    ["detail"] = r.Body["detail"], ["os"] = r.Body["os"], ["version"] = r.Body["version"], ["uuid"] = uuid,
                    ["requested_at"] = DateTime.UtcNow, ["permitted_at"] = null,
                    ["remote_address"] = r.RemoteAddress?.ToString(),
                };
                devices.Add(device);
                File.WriteAllText(StateFile("devices.json"), devices.ToString());
                return device;
            }
        }

        /// <summary>
        /// Answers once this device is permitted; before that, with the device error code.
        /// </summary>
        [Route("GET", "/users/devices/auth_url", AnyDevice = true)]
        private object GetUsersDevicesAuthUrl(Request r)
        {
            if ((bool?)r.Data.Enterprise["device_restriction"] != true)
                throw new ApiError(400, new { error = "bad_request", code = "not_set_device_restriction" });
            CheckDevice(r, r.User);
            return new { url = r.BaseUrl + "/users/devices/" + r.Header("X-DEVICE-DIGEST") };
        }

        private JArray Devices()
        {
            var file = StateFile("devices.json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        /// <summary>
        /// Where the team restricts devices, the request's X-DEVICE-DIGEST must name a permitted
        /// device of the user; else 401 with the code telling why.
        /// </summary>
        private void CheckDevice(Request r, User user)
        {
            if ((bool?)r.Data.Enterprise["device_restriction"] != true)
                return;
            var digest = r.Header("X-DEVICE-DIGEST");
            if (string.IsNullOrEmpty(digest))
                throw DeviceError("request_header_has_no_digest");
            JObject[] mine;
            lock (sync)
                mine = Devices().OfType<JObject>().Where(d => (string)d["user_id"] == user.Id).ToArray();
            var device = mine.FirstOrDefault(d => (string)d["digest"] == digest);
            if (device == null)
                throw DeviceError(mine.Length == 0 ? "no_device_has_been_registered" : "device_exists_but_digest_wrong");
            if (device["permitted_at"] == null || device["permitted_at"].Type == JTokenType.Null)
                throw DeviceError("this_device_does_not_be_permitted_by_admin");
        }

        private static ApiError DeviceError(string code) => new ApiError(401, new { error = "unauthorized", code });
    }
}
