/*
 * Sends one JSON-oriented HTTP request through HttpWebRequest and turns the reply into a typed
 * result or an exception. GetJsonResponse builds the request from a BaseRequest and lets
 * AdjustWebRequest modify it. It then writes the body through a custom encoder or as serialized
 * JSON, and buffers request and response bodies in memory so observers, loggers and decoders can
 * reread them. On an HTTP error it first tries status-specific return values or error models, then
 * runs each registered ResponseErrorProcessor, and then throws CommException. A successful reply
 * goes to the request's responseDecoder if one is set, and otherwise to Json.NET.
 */
using Libms2.Attributes;
using Libms2.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Libms2.Utils
{
    public class RestAPIAccess
    {
        /// <summary>
        /// Runs on every request after the BaseRequest headers are copied and before the timeout
        /// and body are set, so it can override headers or set a timeout that minimumTimeout may
        /// then raise.
        /// </summary>
        public Action<HttpWebRequest> AdjustWebRequest { get; set; }
            = (HttpWebRequest request) => { };

        /// <summary>
        /// Called in list order, and only for error responses that carry an HTTP response and that
        /// neither returnValuePerHttpErrors nor jsonModelPerHttpErrors consumed; CommException
        /// follows after all of them run, unless one of them throws first.
        /// </summary>
        public IList<Action<ResponseErrorData>> ResponseErrorProcessors { get; set; }
            = new List<Action<ResponseErrorData>>();

        /// <summary>
        /// Buffered snapshots passed to each error processor; both streams are rewound to position
        /// 0 before every processor call.
        /// </summary>
        public class ResponseErrorData
        {
            public HttpWebResponse response
            {
                get;
                internal set;
            }

            public Stream requestStream
            {
                get;
                internal set;
            }

            public Stream responseStream
            {
                get;
                internal set;
            }
        }

        /// <summary>
        /// Appends to the current list and returns this, so registrations can be chained.
        /// </summary>
        public RestAPIAccess AddResponseErrorProcessor(Action<ResponseErrorData> action)
        {
            ResponseErrorProcessors.Add(action);
            return this;
        }

        public Uri BaseUri { get; set; }

        /// <summary>
        /// With no BaseUri the relative URL must be an absolute URI, or the Uri constructor throws.
        /// With a base, standard resolution applies, so a base path without a trailing slash loses
        /// its last segment.
        /// </summary>
        public Func<Uri, string, Uri> CombineRequestUrl = (Uri baseUri, string relativeUrl)
            => baseUri != null
                ? new Uri(baseUri, relativeUrl)
                : new Uri(relativeUrl);

        public T GetJsonResponse<T>(BaseRequest baseRequest)
        {

            // Null is rejected with a NullReferenceException whose message is the parameter name.
            if (baseRequest == null)
            {
                throw new NullReferenceException("baseRequest");
            }

            // Cancellation is checked only at fixed points: before building the request, before
            // sending it, and on the error path. The blocking GetResponse call does not observe
            // the token.
            baseRequest.cancellationToken.ThrowIfCancellationRequested();


            var request = (HttpWebRequest)WebRequest.Create(CombineRequestUrl(BaseUri, baseRequest.url));
            request.Accept = "application/json";
            request.Method = baseRequest.method;

            foreach (var header in baseRequest.headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            AdjustWebRequest(request);

            // minimumTimeout can only raise the timeout. Zero leaves it alone, and an already
            // infinite timeout stays infinite. InfiniteTimeSpan makes it infinite. Otherwise the
            // larger value wins, capped at int.MaxValue ms, so a 100000 ms default with a 30 s
            // minimum stays 100000, while 300 s gives 300000.
            if (baseRequest.minimumTimeout != TimeSpan.Zero && request.Timeout != -1)
                if (baseRequest.minimumTimeout == Timeout.InfiniteTimeSpan)
                    request.Timeout = -1;
                else
                    request.Timeout = Math.Max(request.Timeout,
                                               (int)Math.Min(int.MaxValue, baseRequest.minimumTimeout.TotalMilliseconds));

            var jsonSerializer = new JsonSerializer();
            var requestJson = baseRequest.json;
            // Keeps a copy of the JSON body for observers and logs; it stays empty when there is
            // no body or when a custom encoder writes it.
            var memoryStream = new MemoryStream();
            if (requestJson != null)
            {
                // A custom encoder takes over writing the body, including the content type, and
                // nothing is copied into memoryStream.
                if (baseRequest.requestEncoder != null)
                {
                    baseRequest.requestEncoder(
                        new RequestEncoderInfo
                        {
                            baseRequest = baseRequest,
                            request = request
                        });
                }
                else
                {
                    // ContentType is a header, so it is set before GetRequestStream starts the
                    // request.
                    request.ContentType = "application/json";
                    // The JSON is serialized into memoryStream as UTF-8 without a byte-order mark.
                    // leaveOpen true lets disposing the writer flush it without closing the
                    // buffer, which is then rewound and copied to the request stream.
                    using (var requestStream = request.GetRequestStream())
                    {
                        using (var streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(false), 4000, true))
                        {
                            jsonSerializer.Serialize(streamWriter, requestJson);
                        }
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.WriteTo(requestStream);
                    }
                }
            }

            // Observers see the request and the buffered body before the response is awaited.
            baseRequest.requestInfoObserver?.Invoke(new RequestInfoObserver
            {
                baseRequest = baseRequest,
                request = request,
                copyOfRequestStream = memoryStream
            });

            baseRequest.cancellationToken.ThrowIfCancellationRequested();


            HttpWebResponse response;
            try
            {
                // GetResponse throws WebException for error status codes as well as for transport
                // failures; the catch handles both, and Response is null for a transport failure.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = e.Response as HttpWebResponse;

                try
                {
                    baseRequest.cancellationToken.ThrowIfCancellationRequested();

                    // The error body is buffered once so the logger, the error-model parser and
                    // each processor can all reread it.
                    Stream copyOfResponseStream = new MemoryStream();
                    if (response != null)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            responseStream.CopyTo(copyOfResponseStream);
                        }
                    }

                    if (response != null)
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        copyOfResponseStream.Seek(0, SeekOrigin.Begin);
                        baseRequest.requestResponseLog?.Invoke(new RequestResponseLog
                        {
                            ex = e,
                            request = request,
                            requestStream = memoryStream,
                            response = response,
                            responseStream = copyOfResponseStream
                        });
                    }

                    // A mapped return value for the status code skips everything below and is cast
                    // to T, so its runtime type must be compatible with T.
                    if (response != null
                        && baseRequest.returnValuePerHttpErrors != null
                        && baseRequest.returnValuePerHttpErrors.TryGetValue((int)response.StatusCode, out var returnValue))
                    {
                        return (T)returnValue;
                    }

                    // A mapped error-model type turns the body into an HttpErrorWithJsonException.
                    // The type NoJsonResponseFromServer marks statuses whose body is not parsed,
                    // and gives null Json. If deserialization throws, that exception escapes
                    // instead.
                    if (response != null
                        && baseRequest.jsonModelPerHttpErrors != null
                        && baseRequest.jsonModelPerHttpErrors.TryGetValue((int)response.StatusCode, out var errorModelType))
                    {
                        try
                        {
                            copyOfResponseStream.Position = 0;
                            using (var streamReader = new StreamReader(copyOfResponseStream, Encoding.UTF8))
                            {
                                if (errorModelType == typeof(NoJsonResponseFromServer))
                                {
                                    throw new HttpErrorWithJsonException(null, e);
                                }
                                else
                                {
                                    throw new HttpErrorWithJsonException(
                                        jsonSerializer.Deserialize(streamReader, errorModelType), e);
                                }
                            }
                        }
                        finally
                        {
                            response.Dispose();
                        }
                    }

                    if (response != null)
                    {
                        foreach (var item in ResponseErrorProcessors)
                        {
                            memoryStream.Position = 0;
                            copyOfResponseStream.Position = 0;
                            item?.Invoke(new ResponseErrorData
                            {
                                response = response,
                                requestStream = memoryStream,
                                responseStream = copyOfResponseStream
                            });
                        }
                    }

                    // Reached for transport failures and for any status left unmapped, after all
                    // processors have run.
                    throw new CommException(e);
                }
                finally
                {
                    // Disposes the error response whether the method returns the mapped value or
                    // throws.
                    e.Response?.Dispose();
                }
            }

            // The success body is also fully buffered before decoding, so the whole response is
            // held in memory.
            using (response)
            {
                var copyOfResponseStream = new MemoryStream();

                using (var responseStream = response.GetResponseStream())
                {
                    responseStream.CopyTo(copyOfResponseStream);
                }

                memoryStream.Seek(0, SeekOrigin.Begin);
                copyOfResponseStream.Seek(0, SeekOrigin.Begin);
                baseRequest.requestResponseLog?.Invoke(new RequestResponseLog
                {
                    request = request,
                    requestStream = memoryStream,
                    response = response,
                    responseStream = copyOfResponseStream
                });

                // A responseDecoder must store its output in responseDecoderInfo.result, and that
                // value is cast to T.
                if (baseRequest.responseDecoder != null)
                {
                    copyOfResponseStream.Seek(0, SeekOrigin.Begin);
                    var responseDecoderInfo = new ResponseDecoderInfo
                    {
                        baseRequest = baseRequest,
                        request = request,
                        response = response,
                        responseStream = copyOfResponseStream,
                        resultRequestedType = typeof(T)
                    };
                    baseRequest.responseDecoder(responseDecoderInfo);
                    return (T)responseDecoderInfo.result;
                }
                else
                {
                    var stream = copyOfResponseStream;
                    stream.Seek(0, SeekOrigin.Begin);
                    // The body is read as UTF-8 unless a byte-order mark indicates otherwise, and
                    // leaveOpen keeps the buffer open.
                    using (var streamReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                    {
                        // Asking for NoJsonResponseFromServer means the body is ignored and
                        // default(T) is returned.
                        if (typeof(T) == typeof(NoJsonResponseFromServer))
                        {
                            return default(T);
                        }
                        else
                        {
                            return (T)jsonSerializer.Deserialize(streamReader, typeof(T));
                        }
                    }
                }
            }
        }
    }
}
