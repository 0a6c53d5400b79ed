/*
 * Sends JSON requests over one shared HttpClient and turns each response into a typed result or an
 * ApiException. SendRequestAsync builds an HttpRequestMessage and lets GetOrCreateHttpClient
 * attach or clear the bearer token on it. It serializes any body through CreateHttpContent and
 * SerializeJsonIntoStream, adds URL-encoded custom headers, then sends. A success status streams
 * the body into DeserializeJsonFromStream, and any other status reads the body as text into an
 * ApiException. The client is static, so every instance and caller shares it.
 */
using BarcodeScanner.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace BarcodeScanner.Services
{
    public class BaseHttpService
    {
        static JsonSerializerSettings _serializerOptions;

        public BaseHttpService()
        {
            _serializerOptions = new JsonSerializerSettings
            {
                ContractResolver = contractResolver,
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        /// <summary>
        /// Created on first use and shared by all requests; ExecutionAndPublication makes
        /// concurrent first calls build only one client. Every request it sends carries an Accept:
        /// application/json default header.
        /// </summary>
        private static readonly Lazy<HttpClient> _httpClient = new Lazy<HttpClient>(() =>
            new HttpClient { DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } } },
            LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Returns the shared client and puts the token on the message rather than on the client's
        /// default headers, so concurrent requests with different tokens don't see each other's
        /// credentials. A null or empty token clears Authorization on the message.
        /// </summary>
        private static HttpClient GetOrCreateHttpClient(HttpRequestMessage httpMsg, string token = "")
        {
            var httpClient = _httpClient.Value;

            if (!string.IsNullOrEmpty(token))
            {
                httpMsg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            else
            {
                httpMsg.Headers.Authorization = null;
            }
            return httpClient;
        }

        public static async Task<T> SendRequestAsync<T>(Uri url,
                                                        HttpMethod httpMethod,
                                                        IDictionary<string, string> headers,
                                                        object requestData,
                                                        CancellationToken cancellationToken,
                                                        string signedJwtToken = "")
        {
            T result = default(T);
            // A null method falls back to POST.
            var method = httpMethod ?? HttpMethod.Post;

            try
            {
                System.Diagnostics.Debug.WriteLine("baseHttp-SendRequestAsync-url:{0}", url.AbsoluteUri);

                var httpMsg = new HttpRequestMessage(method, url);

                var httpClient = GetOrCreateHttpClient(httpMsg, signedJwtToken);

                if (requestData != null)
                {
                    httpMsg.Content = CreateHttpContent(requestData);
                }

                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        // Header values are URL-encoded as UTF-8 and added without validation, so
                        // non-ASCII text can be sent. For example "a b&c" goes out as "a+b%26c",
                        // and the receiver has to decode it.
                        var enc = HttpUtility.UrlEncode(item.Value, Encoding.UTF8);

                        httpMsg.Headers.TryAddWithoutValidation(item.Key, enc);

                    }
                }

                System.Diagnostics.Debug.WriteLine("baseHttp-SendRequestAsync-httpMsg:{0}", httpMsg);

                // ResponseHeadersRead makes SendAsync complete as soon as the headers arrive,
                // leaving the body to be read from the stream below.
                var response = await httpClient.SendAsync(httpMsg, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                var content = await response.Content.ReadAsStreamAsync();

                System.Diagnostics.Debug.WriteLine("content:{0}", content.ToString());

                if (response.IsSuccessStatusCode)
                {
                    // get the response
                    result = DeserializeJsonFromStream<T>(content);
                }
                else
                {
                    var data = await StreamToStringAsync(content);
                    // A non-success status keeps the HTTP code and raw body text; for example a
                    // 404 with body "not found" gives StatusCode 404 and Content "not found".
                    var ex = new ApiException
                    {
                        StatusCode = (int)response.StatusCode,
                        Content = data,
                    };

                    throw ex;
                }
            }
            catch (ApiException)
            {
                // The ApiException from the status check is rethrown unchanged, so the general
                // handler below doesn't wrap it again.
                throw;
            }
            catch (Exception e)
            {
                // Anything else, such as network failures, cancellation or JSON errors, becomes an
                // ApiException with StatusCode 99 and the exception message, so callers only need
                // to catch ApiException.
                throw new ApiException
                {
                    StatusCode = 99,
                    Content = e.Message
                };
            }

            return result;
        }

        static async Task<string> StreamToStringAsync(Stream stream)
        {
            string content = null;

            if (stream != null)
                using (var sr = new StreamReader(stream))
                    content = await sr.ReadToEndAsync();

            return content;
        }

        /// <summary>
        /// Reads JSON straight from the response stream without first building a string. A null or
        /// unreadable stream yields default(T), for example null for reference types.
        /// </summary>
        static T DeserializeJsonFromStream<T>(Stream stream)
        {
            if (stream == null || !stream.CanRead)
                return default(T);

            using (var sr = new StreamReader(stream))
            using (var jtr = new JsonTextReader(sr))
            {
                var jr = new JsonSerializer();

                return jr.Deserialize<T>(jtr);
            }
        }

        static HttpContent CreateHttpContent(object content)
        {
            HttpContent httpContent = null;

            if (content != null)
            {
                var ms = new MemoryStream();

                SerializeJsonIntoStream(content, ms);

                // Serialization leaves the position at the end; without rewinding, StreamContent
                // would send an empty body.
                ms.Seek(0, SeekOrigin.Begin);

                httpContent = new StreamContent(ms);
                var headerValue = new MediaTypeHeaderValue("application/json");
                headerValue.CharSet = "UTF-8";
                httpContent.Headers.ContentType = headerValue;
            }

            return httpContent;
        }

        public static void SerializeJsonIntoStream(object value, Stream stream)
        {
            // leaveOpen is true, so disposing the writer flushes it without closing the
            // MemoryStream that CreateHttpContent then hands to StreamContent. UTF8Encoding(false)
            // leaves out the byte-order mark.
            using (var sw = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (var jtw = new JsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.None })
            {
                var js = new JsonSerializer();
                js.Serialize(jtw, value);
                jtw.Flush();
            }
        }

        private static DefaultContractResolver contractResolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy()
        };
    }
}
