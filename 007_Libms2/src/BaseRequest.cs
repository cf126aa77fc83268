/*
 * Builds up the description of one HTTP call: a relative URL with {name} placeholders and a query
 * string, a method, a JSON body and headers. It also holds a minimum timeout, per-status error
 * handling, a cancellation token, and callbacks for encoding, decoding, observing and logging.
 * Every setter changes this instance and returns it, so calls chain, and a later call to the same
 * setter replaces the earlier value. Nothing in this class performs I/O.
 */
using Libms2.Utils;
using System;
using System.Collections.Generic;

namespace Libms2
{
    public class BaseRequest
    {
        /// <summary>
        /// Defaults to GET; the verb methods below overwrite it, so the last one called wins.
        /// </summary>
        public string method { get; set; } = "GET";
        public object json = null;
        public string url { get; set; }
        /// <summary>
        /// Keyed by HTTP status code; a later JsonModelForHttpError call for the same code replaces
        /// the earlier type, and ReturnValueForHttpError treats the dictionary below the same way.
        /// </summary>
        public Dictionary<int, System.Type> jsonModelPerHttpErrors = new Dictionary<int, Type>();
        public Dictionary<int, object> returnValuePerHttpErrors = new Dictionary<int, object>();
        public Action<ResponseDecoderInfo> responseDecoder;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
        public Action<RequestEncoderInfo> requestEncoder;
        /// <summary>
        /// Stays None unless SetCancellationToken supplies a token.
        /// </summary>
        public System.Threading.CancellationToken cancellationToken = System.Threading.CancellationToken.None;
        public Action<RequestInfoObserver> requestInfoObserver;
        public Action<RequestResponseLog> requestResponseLog;

        public BaseRequest(String relativeUrl)
        {
            url = relativeUrl;
        }

        public BaseRequest Path(string path, string value)
        {
            // string.Replace swaps every occurrence of the placeholder, and the value goes in as
            // given, without URL encoding; for example "/files/{id}" with Path("id","42") becomes
            // "/files/42", and a name with no placeholder leaves the URL unchanged.
            url = url.Replace("{" + path + "}", value);
            return this;
        }
        public BaseRequest Get() { method = "GET"; return this; }
        public BaseRequest Post() { method = "POST"; return this; }
        public BaseRequest Patch() { method = "PATCH"; return this; }
        public BaseRequest Delete() { method = "DELETE"; return this; }
        public BaseRequest Put() { method = "PUT"; return this; }

        public BaseRequest Json(object json)
        {
            this.json = json;
            return this;
        }

        public BaseRequest Query(string key, string val) { return QueryMulti(key, new[] { val }); }
        /// <summary>
        /// Rebuilds the query string: existing pairs whose raw key equals key are dropped, other
        /// pairs keep their order, and then one key=value pair per value is appended, both sides
        /// percent-encoded by Utenc. Example: "/f?x=1&amp;y=2" with Query("x","a b") gives
        /// "/f?y=2&amp;x=a%20b", and "/f" with Query("k","v") gives "/f?k=v".
        /// </summary>
        public BaseRequest QueryMulti(string key, IEnumerable<string> values)
        {
            var pos = url.IndexOf('?');
            var end = pos < 0 ? url.Length : url.IndexOf('#', pos + 1);
            var qstr = pos < 0 ? "" : url.Substring(pos + 1);
            var dstr = "";
            foreach (var lv in qstr.Split('&'))
            {
                var eq = lv.IndexOf('=');
                // A token without '=' is carried over unchanged; for an empty query the single
                // empty token leaves dstr empty.
                if (eq < 0)
                {
                    if (dstr.Length != 0) dstr += "&";
                    dstr += lv;
                    continue;
                }

                var llv = lv.Substring(0, eq);
                var rv = lv.Substring(eq + 1);
                if (llv == key) continue;
                if (dstr.Length != 0) dstr += "&";
                dstr += llv + "=" + rv;
            }
            // An empty values sequence appends nothing, so QueryMulti(key, empty) only removes
            // key.
            foreach (var v in values)
            {
                if (dstr.Length != 0) dstr += "&";
                dstr += Utenc.UrlEncode(key) + "=" + Utenc.UrlEncode(v);
            }
            url = (pos < 0 ? url : url.Substring(0, pos)) + "?" + dstr + (end < 0 ? "" : url.Substring(end));
            return this;
        }
        /// <summary>
        /// Maps each listed status code to modelType; passing no codes changes nothing.
        /// </summary>
        public BaseRequest JsonModelForHttpError(Type modelType, params int[] httpErrorCodes)
        {
            foreach (var httpErorrCode in httpErrorCodes) jsonModelPerHttpErrors[httpErorrCode] = modelType;
            return this;
        }
        public BaseRequest ReturnValueForHttpError(object returnValue, params int[] httpErrorCodes)
        {
            foreach (var httpErrorCode in httpErrorCodes) returnValuePerHttpErrors[httpErrorCode] = returnValue;
            return this;
        }
        public BaseRequest Header(string key, string value)
        {
            headers[key] = value;
            return this;
        }
        /// <summary>
        /// Defaults to TimeSpan.Zero.
        /// </summary>
        public TimeSpan minimumTimeout { get; set; } = new TimeSpan();
        public BaseRequest MinimumTimeout(TimeSpan minimumTimeout)
        {
            this.minimumTimeout = minimumTimeout;
            return this;
        }
        public BaseRequest ResponseDecoder(Action<ResponseDecoderInfo> responseDecoder)
        {
            this.responseDecoder = responseDecoder;
            return this;
        }
        public BaseRequest RequestEncoder(Action<RequestEncoderInfo> requestEncoder)
        {
            this.requestEncoder = requestEncoder;
            return this;
        }
        public BaseRequest ObserveRequestInfo(Action<RequestInfoObserver> requestInfoObserver)
        {
            this.requestInfoObserver = requestInfoObserver;
            return this;
        }
        public BaseRequest ObserveRequestResponseLog(Action<RequestResponseLog> requestResponseLog)
        {
            this.requestResponseLog = requestResponseLog;
            return this;
        }
        public BaseRequest SetCancellationToken(System.Threading.CancellationToken token)
        {
            cancellationToken = token;
            return this;
        }
    }
}
