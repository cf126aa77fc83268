/*
 * Builds and sends password and refresh-token grants over HttpWebRequest, and keeps the resulting
 * bearer token current for authorized JSON API calls. AuthRequest and CliCnf are fluent builders
 * for credentials and connection settings. MacCli.Auth posts a password grant, stores the returned
 * tokens and expiry in its CliTok, and turns known JSON error bodies into typed exceptions. Every
 * call through GetJsonResponse first refreshes the token when less than ten minutes remain, then
 * holds a read lock for the whole request; each refresh takes the write lock, so it never overlaps
 * requests in flight. AuthResponse and API_Yaml are plain carriers for response JSON and request
 * details.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using System.Security.Cryptography.X509Certificates;
using Libms2.Utils;
using Libms2.Exceptions;
using Libms2.Utils.SwitchRegistry;

namespace Libms2 {
    /// <summary>
    /// Credentials for the password grant sent by MacCli.Auth. User and Pass are required there,
    /// while Code and Team are added to the body only when non-empty; each With method returns this
    /// so settings can be chained.
    /// </summary>
    public class AuthRequest {
        public string User { get; set; }
        public string Pass { get; set; }
        public string Code { get; set; }
        public bool Auth2Support { get; set; }
        public string Team { get; set; }

        public AuthRequest WithUP(string _User, string _Pass)
        {
            User = _User;
            Pass = _Pass;
            return this;
        }

        public AuthRequest WithAuth2Support(bool _Auth2Support)
        {
            Auth2Support = _Auth2Support;
            return this;
        }

        /// <summary>
        /// Supplying a one-time code also switches on Auth2Support, so Auth maps a rejected code to
        /// InvalidOnetimeTokenException instead of a generic CommException.
        /// </summary>
        public AuthRequest WithC(string _Code)
        {
            Code = _Code;
            Auth2Support = true;
            return this;
        }

        public AuthRequest WithTeam(string _Team)
        {
            Team = _Team;
            return this;
        }
    }

    /// <summary>
    /// Holds a parsed JSON object; derived response types read their properties from it on every
    /// access rather than caching them.
    /// </summary>
    public class JsonResponse {
        public JObject Js;
    }

    /// <summary>
    /// Like JsonResponse but holds any JToken, so it can wrap values that are not JSON objects.
    /// </summary>
    public class JsonResponse2 {
        public JToken Js;
    }

    /// <summary>
    /// Getters read Js live: a missing key yields an empty string through Convert.ToString and 0
    /// through Convert.ToInt32.
    /// </summary>
    public class AuthResponse : JsonResponse {
        public string AccessToken {
            get {
                return Convert.ToString(Js["access_token"]);
            }
        }
        /// <summary>
        /// Seconds until the access token lapses; a missing value gives 0, which makes the stored
        /// expiry equal to now, so the next API call refreshes at once.
        /// </summary>
        public int ExpiresIn {
            get {
                return Convert.ToInt32(Js["expires_in"]);
            }
        }
        public string RefreshToken {
            get {
                return Convert.ToString(Js["refresh_token"]);
            }
        }
        public string TokenType {
            get {
                return Convert.ToString(Js["token_type"]);
            }
        }
        public string Login {
            get {
                return Convert.ToString(Js["login"]);
            }
        }
        /// <summary>
        /// Wraps the login value in DigestRegistry.OnlyAccountNotEmail, building a new instance on
        /// each read.
        /// </summary>
        public DigestRegistry.OnlyAccountNotEmail AccountRef {
            get {
                return new DigestRegistry.OnlyAccountNotEmail(Login);
            }
        }
    }

    /// <summary>
    /// Connection settings for MacCli. The constructor fills HttpTimeout and UA, while AuthUrl must
    /// be set before Auth or any refresh, and BaseUrl before API calls.
    /// </summary>
    public class CliCnf {
        public int HttpTimeout { get; set; }
        public string AuthUrl { get; set; }
        public string UA { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool OreOre { get; set; }
        public string EnvKey { get; set; }
        public string CommonNamePart { get; set; }
        public bool NoProxy { get; set; }
        public Uri BaseUrl { get; set; }

        public CliCnf WithAuthUrl(string AuthUrl)
        {
            this.AuthUrl = AuthUrl;
            return this;
        }

        public CliCnf WithClientId(string ClientId)
        {
            this.ClientId = ClientId;
            return this;
        }

        public CliCnf WithClientSecret(string ClientSecret)
        {
            this.ClientSecret = ClientSecret;
            return this;
        }

        public CliCnf WithOreOre(bool OreOre)
        {
            this.OreOre = OreOre;
            return this;
        }

        public CliCnf WithEnvKey(string EnvKey)
        {
            this.EnvKey = EnvKey;
            return this;
        }

        public CliCnf WithCommonNamePart(string CommonNamePart)
        {
            this.CommonNamePart = CommonNamePart;
            return this;
        }

        public CliCnf WithNoProxy(bool NoProxy)
        {
            this.NoProxy = NoProxy;
            return this;
        }

        /// <summary>
        /// Stores the base address for JSON API calls; the Uri constructor throws on a string that
        /// is not an absolute URI.
        /// </summary>
        public CliCnf WithAPIUrlPrefix(string BaseUrl)
        {
            this.BaseUrl = new Uri(BaseUrl);
            return this;
        }

        /// <summary>
        /// Keeps the scheme, host and port of the given address but replaces its path with
        /// /oauth/token and drops any query, so a base with path /api and query x=1 becomes the
        /// same origin with path /oauth/token.
        /// </summary>
        public CliCnf WithAuthUrlPrefix(string BaseUrl)
        {
            var urlWithAuthPath = new UriBuilder(BaseUrl);
            urlWithAuthPath.Query = "";
            urlWithAuthPath.Path = "/oauth/token";
            AuthUrl = urlWithAuthPath.Uri.ToString();
            return this;
        }

        /// <summary>
        /// A null AuthUrl is hashed as the empty string, so two configs with equal AuthUrl give
        /// equal values within one process.
        /// </summary>
        public int GetTargetHash()
        {
            return (AuthUrl ?? "").GetHashCode();
        }

        public CliCnf()
        {
            // 120000 ms, two minutes; ApplyCommonHeaders later raises any value below 10000 ms to
            // 10000.
            HttpTimeout = 2 * 60 * 1000;
            UA = "Libms2/" + typeof(CliCnf).Assembly.GetName().Version;
        }
    }

    /// <summary>
    /// Mutable token state shared by Auth, refreshes and outgoing requests of one MacCli. ExpiresIn
    /// is an absolute local time, not a duration; its default of DateTime.MinValue forces a refresh
    /// before the first API call.
    /// </summary>
    public class CliTok {
        /// <summary>
        /// After Clear this yields the Bearer prefix followed by nothing, because AccessToken is
        /// then empty.
        /// </summary>
        public string Authorization => "Bearer " + AccessToken;
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string LastUserId { get; set; }
        public DateTime ExpiresIn { get; set; }
        public string Digest { get; set; }

        public void Clear()
        {
            AccessToken = "";
            RefreshToken = "";
            ExpiresIn = DateTime.MinValue;
            Digest = "";
            LastUserId = "";
        }
        /// <summary>
        /// Copies all five token fields from another instance; the argument itself is not kept.
        /// </summary>
        public void Eat(CliTok tmp)
        {
            AccessToken = tmp.AccessToken;
            RefreshToken = tmp.RefreshToken;
            ExpiresIn = tmp.ExpiresIn;
            Digest = tmp.Digest;
            LastUserId = tmp.LastUserId;
        }
    }

    /// <summary>
    /// Client that authenticates, keeps its CliTok current and issues authorized JSON calls; the
    /// token is read under the read lock by requests and replaced under the write lock by
    /// refreshes.
    /// </summary>
    public class MacCli {
        /// <summary>
        /// Created with the default no-recursion policy, so a thread holding one mode of this lock
        /// cannot enter another; the order of steps in GetAuthorizationHeader depends on this.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockTokenRefresh = new ReaderWriterLockSlim();
        private static Logger CCLogger = LogManager.GetLogger("ClientCert");
        private static Logger Log = LogManager.GetCurrentClassLogger();
        private readonly Logger _refreshTokenLogger = LogManager.GetLogger("RefreshToken");
        /// <summary>
        /// Refresh margin: with expires_in 3600 the first request after about 50 minutes triggers a
        /// refresh.
        /// </summary>
        private readonly TimeSpan _spareTime = TimeSpan.FromMinutes(10);
        private CliCnf vc;
        private CliTok vt;

        /// <summary>
        /// Called with the user id after a refresh has stored the new token, while the write lock
        /// is still held; a handler that sends a request through this client would try to take the
        /// read lock and throw LockRecursionException.
        /// </summary>
        public Action<string> RefreshByDone;

        /// <summary>
        /// Optional hook run by GetJsonResponse after it builds its RestAPIAccess and before the
        /// call.
        /// </summary>
        public Action<RestAPIAccess> AdjustRestAPIAccess;

        /// <summary>
        /// Optional hook run by GetJsonResponse on the request just before the call is made.
        /// </summary>
        public Action<BaseRequest> AdjustBaseRequest;

        public MacCli()
        {
            vc = new CliCnf();
            vt = new CliTok();
        }
        public MacCli(CliCnf vc)
        {
            this.vc = vc;
            vt = new CliTok();
        }
        /// <summary>
        /// The other two constructors leave airbrake null, and every notification goes through ?.,
        /// so error reporting is then skipped.
        /// </summary>
        public MacCli(CliCnf vc, CliTok vt, Sharpbrake.Client.AirbrakeNotifier airbrake)
        {
            this.vc = vc;
            this.vt = vt;
            this.airbrake = airbrake;
        }

        private Sharpbrake.Client.AirbrakeNotifier airbrake { get; }

        /// <summary>
        /// Extracts the CN value from a distinguished name; CN stays empty when none is present,
        /// and the last CN line wins when there are several.
        /// </summary>
        internal class SubjectParser {
            public SubjectParser(X500DistinguishedName body)
            {
                CN = "";
                // Format(true) puts each relative name on its own line; CRLF is normalised so a
                // single split on newline covers both line endings.
                var data = body.Format(true).Replace("\r\n","\n").Split('\n');
                foreach(var v in data) {
                    // Splits only at the first equals sign so values containing one stay whole:
                    // CN="a=b" gives key CN and, after the quotes are trimmed, value a=b.
                    var t1 = v.Split(new[] { '=' }, 2);
                    if(t1.Length == 2) {
                        var k1 = t1[0];
                        var v1 = t1[1].Trim('"');
                        if(k1 == "CN") {
                            CN = v1;
                        }
                    }
                }
            }
            public string CN { get; set; }
        }
        /// <summary>
        /// Sends a password grant to AuthUrl and, on success, stores the access token, refresh
        /// token, expiry and user name in the CliTok before returning the parsed response. A null
        /// request, User, Pass or AuthUrl raises NullReferenceException before any network call.
        /// </summary>
        public AuthResponse Auth(AuthRequest v1)
        {
            if (v1 == null) {
                throw new NullReferenceException("v1");
            }
            if (v1.User == null) {
                throw new NullReferenceException("User");
            }
            if (v1.Pass == null) {
                throw new NullReferenceException("Pass");
            }
            if (vc.AuthUrl == null) {
                throw new NullReferenceException("AuthUrl");
            }
            var request = (HttpWebRequest)WebRequest.Create(vc.AuthUrl);
            ApplyCommonHeaders(request);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Headers["X-NBS-Client"] = "win";
            request.Method = "POST";
            var body = new JObject();
            body["grant_type"] = "password";
            body["username"] = v1.User;
            body["password"] = v1.Pass;
            body["scope"] = "";
            body["client_id"] = vc.ClientId;
            body["client_secret"] = vc.ClientSecret;
            // Optional fields are omitted rather than sent empty.
            if (!string.IsNullOrEmpty(v1.Code)) {
                body["onetime_token"] = v1.Code;
            }
            if (!string.IsNullOrEmpty(v1.Team)) {
                body["enterprise_account"] = v1.Team;
            }
            var reqser = new JsonSerializer();
            // The body is fully written and the stream closed before GetResponse is called.
            using(var reqs = request.GetRequestStream()) {
                using(var reqw = new StreamWriter(reqs, Encoding.ASCII)) {
                    reqser.Serialize(reqw, body);
                }
            }
            body["password"] = "***";
            body["client_id"] = "***";
            body["client_secret"] = "***";
            HttpWebResponse response;
            try {
                response = (HttpWebResponse)request.GetResponse();
            } catch(WebException err) {
                airbrake?.NotifyAsync(err, null, Sharpbrake.Client.Model.Severity.Warning);
                // Without Auth2Support every failure becomes a CommException. With it, a 400
                // response whose media type, ignoring parameters such as charset, is
                // application/json is parsed, and its error code is mapped to a specific
                // exception.
                if (v1.Auth2Support)
                {
                    response = err.Response as HttpWebResponse;
                    if (response != null &&
                        response.StatusCode == HttpStatusCode.BadRequest && "application/json".Equals(response.Headers.Get("Content-Type").Split(';')[0].Trim()))
                    {
                        using (var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            var js = (JObject)reqser.Deserialize(sr, typeof(JObject));
                            response.Close();

                            // Checks run in order and the first matching error code throws;
                            // invalid_resource_owner and invalid_grant both end in
                            // InvalidResourceOwnerException.
                            if (js.GetValue("error") is JValue err2 && "invalid_onetime_token".Equals(err2.Value?.ToString() ?? ""))
                            {
                                throw new InvalidOnetimeTokenException();
                            }
                            if (js.GetValue("error") is JValue err3 && "require_hotp_onetime_token".Equals(err3.Value?.ToString() ?? ""))
                            {
                                throw new RequireOnetimeTokenException { HOTP = true };
                            }
                            if (js.GetValue("error") is JValue err4 && "require_totp_onetime_token".Equals(err4.Value?.ToString() ?? ""))
                            {
                                throw new RequireOnetimeTokenException { HOTP = false };
                            }
                            if (js.GetValue("error") is JValue err5 && "invalid_resource_owner".Equals(err5.Value?.ToString() ?? ""))
                            {
                                throw new InvalidResourceOwnerException();
                            }
                            if (js.GetValue("error") is JValue err6 && "require_set_onetime_password".Equals(err6.Value?.ToString() ?? ""))
                            {
                                throw new RequireSetOnetimePasswordException();
                            }
                            if (js.GetValue("error") is JValue err7 && "cannot_login_with_overlapped_email".Equals(err7.Value?.ToString() ?? ""))
                            {
                                throw new CannotLoginWithOverlappedEmailException();
                            }
                            if (js.GetValue("error") is JValue err8 && "invalid_grant".Equals(err8.Value?.ToString() ?? ""))
                            {
                                throw new InvalidResourceOwnerException();
                            }

                            // Unknown codes fall back to AuthUnexpectedException, carrying
                            // error_description if present or an empty message, with the
                            // WebException as the inner cause.
                            if (js.GetValue("error_description") is JValue error_description)
                            {
                                throw new AuthUnexpectedException(error_description.Value?.ToString() ?? "", err);
                            }
                            else
                            {
                                throw new AuthUnexpectedException("", err);
                            }
                        }
                    }
                }

                // Reached for any other failure: no response, a status other than 400, a non-JSON
                // body, or Auth2Support off.
                throw new CommException(err);
            }
            using(response) {
                using (var sr = new StreamReader(response.GetResponseStream(), Encoding.ASCII)) {
                    var js = (JObject)reqser.Deserialize(sr, typeof(JObject));
                    var res = new AuthResponse();
                    res.Js = js;
                    // Expiry is stored as an absolute local time: expires_in 7200 read at 10:00
                    // gives 12:00.
                    vt.ExpiresIn = DateTime.Now.AddSeconds(res.ExpiresIn);
                    vt.AccessToken = res.AccessToken;
                    vt.RefreshToken = res.RefreshToken;
                    vt.LastUserId = v1.User;
                    return res;
                }
            }
        }
        
        /// <summary>
        /// Maps an error response from a token refresh to a typed exception and always throws. A
        /// 401 JSON body is checked by its code field, a 403 JSON body only for forbidden_ip_error,
        /// and anything else, including unmatched codes, ends in a CommException wrapping the
        /// original error.
        /// </summary>
        private void ProcessCommException(WebException err) {
            var response = err.Response as HttpWebResponse;

            if(response != null && 
                response.StatusCode == HttpStatusCode.Unauthorized && "application/json".Equals(response.Headers.Get("Content-Type").Split(';')[0].Trim())) {
                var reqser = new JsonSerializer();
                using(var sr = new StreamReader(response.GetResponseStream(),Encoding.UTF8)) {
                    var js = (JObject)reqser.Deserialize(sr, typeof(JObject));
                    // The body is consumed here, so an unmatched 401 code falls through past the
                    // 403 check to the final CommException.
                    response.Close();

                    if(js.GetValue("code") is JValue err1 && "request_header_has_no_digest".Equals(err1.Value?.ToString() ?? "")) {
                        throw new RequestHeaderHasNoDigestException();
                    }
                    if(js.GetValue("code") is JValue err2 && "this_device_does_not_be_permitted_by_admin".Equals(err2.Value?.ToString() ?? "")) {
                        throw new ThisDeviceDoesNotBePermittedByAdminException();
                    }

                    if(js.GetValue("code") is JValue err10 && "same_uuid_exists_in_enterprise".Equals(err10.Value?.ToString() ?? "")) {
                        throw new SameUuidExistsInEnterpriseException();
                    }
                    if(js.GetValue("code") is JValue err11 && "no_device_has_been_registered".Equals(err11.Value?.ToString() ?? "")) {
                        throw new NoDeviceHasBeenRegisteredException();
                    }
                    if(js.GetValue("code") is JValue err12 && "device_exists_but_digest_wrong".Equals(err12.Value?.ToString() ?? "")) {
                        throw new DeviceExistsButDigestWrongException();
                    }
                }
            }
            if(response != null && 
                response.StatusCode == HttpStatusCode.Forbidden && "application/json".Equals(response.Headers.Get("Content-Type").Split(';')[0].Trim())) {
                var reqser = new JsonSerializer();
                using(var sr = new StreamReader(response.GetResponseStream(),Encoding.UTF8)) {
                    var js = (JObject)reqser.Deserialize(sr, typeof(JObject));
                    response.Close();

                    if(js.GetValue("code") is JValue err2 && "forbidden_ip_error".Equals(err2.Value?.ToString() ?? "")) {
                        throw new ForbiddenIPErrorException();
                    }
                }
            }

            throw new CommException(err);
        }

        /// <summary>
        /// Sets what token and API requests share: client marker, timeout, user agent, UI language,
        /// device digest and UUID, proxy choice and the OreOre setting for the request URI.
        /// </summary>
        protected void ApplyCommonHeaders(HttpWebRequest r1)
        {
            r1.Headers["X-NBS-Client"] = "win";
            r1.Timeout = vc.HttpTimeout;
            r1.UserAgent = vc.UA;
            // Two-letter ISO code of the current UI culture, for example ja under a Japanese UI or
            // en under English.
            r1.Headers[HttpRequestHeader.AcceptLanguage] = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The digest header is sent only once a Digest has been stored in the CliTok.
            if (!string.IsNullOrEmpty(vt.Digest)) {
                r1.Headers["X-DEVICE-DIGEST"] = vt.Digest;
            }
            // If the machine UUID cannot be read, the failure is logged at Info level and the
            // request goes out without that header.
            try
            {
                r1.Headers["X-DEVICE-UUID"] = ComputerSpecific.GetComputerUuid();
            }
            catch(Exception err)
            {
                Log.Info(err, "端末 ID の取得に失敗しました");
            }

            // Ten-second lower bound: a configured 5000 ms becomes 10000, while the default 120000
            // is kept.
            r1.Timeout = Math.Max(10000, r1.Timeout);

            // A null Proxy makes the request connect directly, bypassing the system proxy.
            if(vc.NoProxy) {
                r1.Proxy = null;
            }

            OreOre.Instance.Set(r1.RequestUri, vc.OreOre);
        }

        /// <summary>
        /// Carries the Authorization value captured for one request and runs a callback on Dispose;
        /// GetAuthorizationHeader uses it to release the read lock when the call ends.
        /// </summary>
        private class AuthorizationHeader : IDisposable
        {
            private readonly Action _onDispose;

            public AuthorizationHeader(string authorization, Action onDispose)
            {
                Authorization = authorization;
                _onDispose = onDispose;
            }

            public string Authorization { get; }

            public void Dispose()
            {
                _onDispose();
            }
        }

        /// <summary>
        /// Forces a refresh with the stored refresh token regardless of expiry; the write lock
        /// waits until requests holding the read lock have finished.
        /// </summary>
        public void Refresh(string userId)
        {
            // Prevent simultaneous refresh.
            _lockTokenRefresh.EnterWriteLock();
            try
            {
                RefreshBy(vt.RefreshToken, userId);
            }
            finally
            {
                _lockTokenRefresh.ExitWriteLock();
            }
        }

        /// <summary>
        /// Posts a refresh_token grant and replaces the token, refresh token, expiry and user id in
        /// the CliTok. Callers must already hold the write lock, as Refresh,
        /// ApplyRefreshTokenFromLastLogin and RefreshOnlyIfExpired do.
        /// </summary>
        private void RefreshBy(string refresh_token, string userId)
        {
            _refreshTokenLogger.Debug("Refreshing");

            var request = (HttpWebRequest)WebRequest.Create(vc.AuthUrl);
            ApplyCommonHeaders(request);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "POST";
            var body = new JObject();
            body["grant_type"] = "refresh_token";
            body["refresh_token"] = refresh_token;
            body["client_id"] = vc.ClientId;
            body["client_secret"] = vc.ClientSecret;
            var reqser = new JsonSerializer();
            using (var reqs = request.GetRequestStream()) {
                using (var reqw = new StreamWriter(reqs, Encoding.ASCII)) {
                    reqser.Serialize(reqw, body);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException err)
            {
                airbrake?.NotifyAsync(err, null, Sharpbrake.Client.Model.Severity.Warning);
                _refreshTokenLogger.Warn(err, "Failure");
                // ProcessCommException throws on every path, turning known 401 and 403 bodies into
                // specific exceptions.
                ProcessCommException(err);
                throw new CommException(err);
            }
            using (response)
            {
                using (var sr = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
                {
                    var js = (JObject)reqser.Deserialize(sr, typeof(JObject));
                    _refreshTokenLogger.Debug("Successful");
                    var res = new AuthResponse();
                    res.Js = js;
                    // Same expiry handling as Auth; the refresh_token in this response replaces
                    // the one that was just used.
                    vt.ExpiresIn = DateTime.Now.AddSeconds(res.ExpiresIn);
                    vt.AccessToken = res.AccessToken;
                    vt.RefreshToken = res.RefreshToken;
                    vt.LastUserId = userId;
                    RefreshByDone?.Invoke(userId);
                }
            }
        }

        /// <summary>
        /// Starts the session from a refresh token obtained by an earlier login instead of calling
        /// Auth with a password, under the same write lock as Refresh.
        /// </summary>
        public void ApplyRefreshTokenFromLastLogin(string refresh_token, string userId)
        {
            // Prevent simultaneous refresh.
            _lockTokenRefresh.EnterWriteLock();
            try
            {
                RefreshBy(refresh_token, userId);
            }
            finally
            {
                _lockTokenRefresh.ExitWriteLock();
            }
        }

        /// <summary>
        /// Host part of AuthUrl; the Uri constructor throws if AuthUrl is null or not absolute.
        /// </summary>
        public string GetHost()
        {
            return new Uri(vc.AuthUrl).Host;
        }

        /// <summary>
        /// Runs the blocking GetJsonResponse on a thread-pool thread so callers can await it.
        /// </summary>
        public async Task<T> GetJsonResponseAsync<T>(BaseRequest baseRequest)
        {
            return await Task.Run( async () => GetJsonResponse<T>(baseRequest) );
        }

        /// <summary>
        /// Makes one authorized JSON call. The read lock taken in GetAuthorizationHeader is held
        /// until the using block ends, so a refresh cannot swap the token while this request is in
        /// flight.
        /// </summary>
        public T GetJsonResponse<T>(BaseRequest baseRequest)
        {
            using (var authorizationHeader = GetAuthorizationHeader())
            {
                // The request adjuster applies the common headers first, then Accept, the bearer
                // value captured in authorizationHeader and the request's HTTP method.
                var api = new RestAPIAccess
                {
                    AdjustWebRequest = request =>
                    {
                        ApplyCommonHeaders(request);
                        request.Accept = "application/json";
                        request.Headers[HttpRequestHeader.Authorization] = authorizationHeader.Authorization;
                        request.Method = baseRequest.method;
                    },
                    BaseUri = vc.BaseUrl
                };
                // The hooks run after the defaults are set, so they can replace BaseUri or
                // AdjustWebRequest on the access object or change fields of the request.
                AdjustRestAPIAccess?.Invoke(api);
                AdjustBaseRequest?.Invoke(baseRequest);

                return api.GetJsonResponse<T>(baseRequest);
            }
        }

        /// <summary>
        /// Refreshes first, while this thread holds no mode of the lock, because taking the write
        /// lock while holding the read lock would throw under the no-recursion policy; only then is
        /// the read lock entered, and the returned object releases it on Dispose.
        /// </summary>
        private AuthorizationHeader GetAuthorizationHeader()
        {
            RefreshOnlyIfExpired();
            var result = new AuthorizationHeader(vt.Authorization, () => _lockTokenRefresh.ExitReadLock());
            _lockTokenRefresh.EnterReadLock();
            return result;
        }

        /// <summary>
        /// With 5 minutes left the token is inside the 10-minute margin and RefreshBy runs; with 30
        /// minutes left the method returns without touching the lock.
        /// </summary>
        private void RefreshOnlyIfExpired()
        {
            // First, check if the token needs to be refreshed. This check is done without any locks.
            if (vt.ExpiresIn.Subtract(DateTime.Now) < _spareTime)
            {
                // Prevent simultaneous refresh.
                _lockTokenRefresh.EnterWriteLock();
                try
                {
                    // Next, check again if the token still needs refreshing. This check is necessary
                    // because other operations may have acquired the lock and already refreshed the token
                    // before we had acquired the lock.
                    if (vt.ExpiresIn.Subtract(DateTime.Now) < _spareTime)
                    {
                        _refreshTokenLogger.Debug("Issuing a refresh due to nearly expiration");
                        RefreshBy(vt.RefreshToken, vt.LastUserId);
                    }
                }
                finally
                {
                    _lockTokenRefresh.ExitWriteLock();
                }
            }
        }
    }

    public class NoJsonResponseFromServer {}

    /// <summary>
    /// Property bag of request and response details; Headers starts as an empty dictionary so
    /// entries can be added without a null check.
    /// </summary>
    public class API_Yaml
    {
        public long Rid { get; set; }
        public long Tid { get; set; }
        public string PrintType { get; set; }
        public string Method { get; set; }
        public string RequestUri { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public int? StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public Dictionary<string,string> Headers { get; set; }
        public object Json { get; set; }
        public API_Yaml()
        {
            Headers = new Dictionary<string, string>();
        }
    }
}
