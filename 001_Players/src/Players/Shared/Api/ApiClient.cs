/*
 * Extension methods on HttpClient for JSON GET, POST and DELETE calls. They turn almost every
 * failure into a default result and log it, while a 401 alone is thrown as UnauthorizedException.
 * DataProvider wraps each of them to catch that exception, log in again and repeat the call once.
 * Get reads the body as a stream through DataProvider's shared serializer, and the POST variants
 * read it as a string and use the JSON extension helpers. Every method times itself with a
 * Stopwatch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidPlayer;
using Newtonsoft.Json;
using Players.Shared.Api.Models;
using Serilog;

namespace Players.Shared.Api
{
    public static class ApiClient
    {
        /// <summary>
        /// Returns default(T) on network, cancellation, parse or other non-success responses; only
        /// 401 escalates, as UnauthorizedException, so DataProvider can relogin and retry.
        /// </summary>
        public static async Task<T> Get<T>(this HttpClient Client, string url)
        {
            var sw = new Stopwatch();
            sw.Start();
            Log.Verbose("GET '{Url}'", url);
            try
            {
                var response = await Client.GetAsync(url);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Only 401 triggers a relogin and one retry; other failures, such as 404 and
                    // 500, are logged below.
                    throw new UnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(responseStream))
                using (var jsonReader = new JsonTextReader(streamReader))
                {
                    // Deserializing straight from the stream avoids buffering the body as a
                    // string. The serializer's Error handler in DataProvider marks parse errors as
                    // handled, so a malformed member is logged and skipped instead of failing the
                    // response.
                    var responseObject = DataProvider._serializer.Deserialize<T>(jsonReader);

                    Log.Verbose("GET '{Url}' completed", url);

                    return responseObject;
                }
            }
            catch (UnauthorizedException)
            {
                // This catch must come before the general handlers. Otherwise the 401 would be
                // swallowed as default and never reach DataProvider's relogin and retry.
                throw;
            }
            catch (HttpRequestException ex)
            {
                // A failure whose message contains one of these fragments, such as an unreachable
                // network or a timeout, returns default without an error log.
                if (!ex.Message.Contains("Network is unreachable")
                    && !ex.Message.Contains("Connection reset by peer")
                    && !ex.Message.Contains("HandleError")
                    && !ex.Message.Contains("The operation has timed out."))
                {
                    Log.Error(ex, "GET '{Url}'", url);
                }

                return default;
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException, just as it does
                // explicit cancellation, so both cases end here as a warning.
                Log.Warning("GET '{Url}' task cancelled", url);

                return default;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GET '{Url}'", url);

                return default;
            }
            finally
            {
                // Runs on every exit path, including a rethrown 401, so failed calls are timed
                // too.
                sw.Stop();
                Log.Verbose("GET '{Url}' after {Time} ms", url, sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Sends request serialized as JSON, or no body when request is null, as
        /// AssignScreenToChannelAsync does. Any failure other than 401 is logged and yields
        /// default: for example, Post&lt;bool&gt; returns false and Post&lt;int&gt; returns 0.
        /// </summary>
        public static async Task<T> Post<T>(this HttpClient Client, string url, object request)
        {
            var sw = new Stopwatch();
            sw.Start();

            Log.Verbose("POST '{Url}'", url);

            try
            {
                var jsonString = request != null
                    ? await request.SerializeJsonAsync()
                    : null;

                var data = request != null
                    ? new JsonContent(jsonString)
                    : null;

                var response = await Client.PostAsync(url, data);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                // A null body, or one starting with '<' such as an HTML page, returns default
                // without being parsed.
                var responseString = await response.Content.ReadAsStringAsync();

                //defensive
                if (responseString == null || responseString.StartsWith("<", StringComparison.Ordinal))
                    return default;

                
                var responseObject = await responseString.DeserializeJsonAsync<T>();

                Log.Verbose("POST '{Url}' completed", url);

                return responseObject;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                // Cancellation and timeouts return default silently here, unlike Get, which logs a
                // warning.
                return default;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "POST '{Url}'", url);

                return default;
            }
            finally
            {
                sw.Stop();
                Log.Verbose("POST '{Url}' after {Time} ms", url, sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Follows the same flow as Post but makes no Log calls. It also skips
        /// EnsureSuccessStatusCode and the '&lt;' check, so the body of a non-401 error status
        /// still goes to the deserializer. Any exception from the request or the parse becomes
        /// default.
        /// </summary>
        public static async Task<T> PostWithoutLogging<T>(this HttpClient Client, string url, object request)
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                var jsonString = request != null
                    ? await request.SerializeJsonAsync()
                    : null;

                var data = request != null
                    ? new JsonContent(jsonString)
                    : null;

                var response = await Client.PostAsync(url, data);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedException();
                }

                var responseString = await response.Content.ReadAsStringAsync();

                var responseObject = await responseString.DeserializeJsonAsync<T>();

                return responseObject;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                return default;
            }
            catch (Exception)
            {
                return default;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Returns nothing, so apart from a 401 the caller cannot tell a failed delete from a
        /// successful one; errors are only logged.
        /// </summary>
        public static async Task Delete(this HttpClient Client, string url)
        {
            var sw = new Stopwatch();
            sw.Start();

            Log.Verbose("DELETE '{0}'", url);
            try
            {
                var response = await Client.DeleteAsync(url);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                Log.Verbose("DELETE '{Url}' completed", url);

                return;
            }
            catch (UnauthorizedException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                Log.Warning("GET '{Url}' task cancelled", url);

                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "DELETE '{Url}'", url);

                return;
            }
            finally
            {
                sw.Stop();
                Log.Verbose("DELETE '{Url}' after {Time} ms", url, sw.ElapsedMilliseconds);
            }
        }
    }
}
