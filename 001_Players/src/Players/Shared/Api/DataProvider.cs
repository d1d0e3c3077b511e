/*
 * Holds the process-wide HttpClient, the JSON serializer and the bearer token, and exposes one
 * typed method per server endpoint. Every endpoint method except LoginAsync goes through the Get,
 * Post, PostWithoutLogging or Delete wrappers at the bottom. Those wrappers call the ApiClient
 * extensions and, on UnauthorizedException, run Relogin and repeat the call once. LoginAsync puts
 * the new token on the shared client, so the retry carries it. The static constructor also
 * replaces JsonConvert's global default settings.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AndroidPlayer;
using MediaManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Players.Shared.Api.Models;
using Serilog;

namespace Players.Shared.Api
{
    public static class DataProvider
    {
        /// <summary>
        /// Fallback credentials that Relogin writes into Settings when no username is stored.
        /// </summary>
        public static string DemoUsername = "player@quanerex";
        public static string DemoPassword = "<demo-password>";
        /// <summary>
        /// Read once when the class is initialized, and an environment variable overrides the
        /// built-in address. Endpoint paths are relative, so the address needs a trailing '/': a
        /// base ending in /api/ plus "token" gives /api/token, but a base ending in /api would give
        /// /token. Field initializers run before the static constructor, so Client sees this value.
        /// </summary>
        public static Uri BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZENRATIX_API_URL") ?? "https://app.zenratix.example/api/");

        /// <summary>
        /// Shared by every request. SetToken and LoginAsync set its default Authorization header,
        /// so the token applies to all later calls.
        /// </summary>
        public static HttpClient Client { get; set; }

        /// <summary>
        /// ApiClient.Get uses this serializer for streaming deserialization.
        /// </summary>
        public static JsonSerializer _serializer = new Newtonsoft.Json.JsonSerializer();
        
        static DataProvider()
        {
            _serializer.Converters.Add(new ColorJsonConverter());
            
            Client = new HttpClient()
            {
                BaseAddress = BaseAddress
            };

            _serializer.Error += _serializer_Error;

            var settings = new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented };
            settings.Converters.Add(new ColorJsonConverter());
            
            settings.Error += _serializer_Error;

            // Replaces JsonConvert's defaults for the whole process. Every JsonConvert call
            // without explicit settings, such as those in LoginAsync and GetDevDataAsync, then
            // gets indented output, the color converter and the error handler.
            JsonConvert.DefaultSettings = () => settings;
        }

        private static void _serializer_Error(object sender, ErrorEventArgs e)
        {
            Log.Error("Error parsing JSON: " + e.ErrorContext.Error.Message);
            // Marking the error handled makes Newtonsoft skip the failing value and go on. The
            // property is left at its default instead of the whole deserialization throwing.
            e.ErrorContext.Handled = true;
        }

        public static void SetToken(string token)
        {
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Posts the credentials as a form to the token endpoint. Unlike the ApiClient methods, a
        /// non-success status throws HttpRequestException from EnsureSuccessStatusCode straight to
        /// the caller. On success, the access token becomes the shared client's bearer header.
        /// </summary>
        public static async Task<TokenResponse> LoginAsync(string username, string password)
        {
            Client.DefaultRequestHeaders.Remove("Authentication");

            var response = await Client.PostAsync("token", new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
            }));

            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(json);
            
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenResponse.access_token);

            return tokenResponse;
        }

        public static async Task<DevPlayerData> GetDevDataAsync()
        {
            var response = await Get<DevPlayerData>("devplayer/data");

            // Get returns null when the request fails, and so does this; data holds nested JSON as
            // a string.
            if (response == null)
                return null;

            response.PresentationData = JsonConvert.DeserializeObject<PresentationData>(response.data);

            // The duration from the outer response is overwritten with the value computed from the
            // parsed presentation.
            response.PresentationData.duration = response.PresentationData.GetPresentationDuration();
            
            return response;
        }

        public static async Task<GetPresentationResponse> GetPresentation(int id)
        {
            var response = await Get<GetPresentationResponse>($"presentations/{id}");

            // When Meta is null, "{}" yields an empty PresentationData rather than null. A failed
            // request returns null untouched.
            if (response != null) 
                response.PresentationData = await (response?.Meta ?? "{}").DeserializeJsonAsync<PresentationData>();
            
            return response;
        }

        public static async Task<List<ChannelData>> GetChannelsForDeviceAsync()
        {
            var response = await Get<List<ChannelData>>($"channels/all");
            return response;
        }

        public static async Task<RegisterDeviceResponse> RegisterDeviceAsync(RegisterDeviceRequest request)
        {
            var response = await Post<RegisterDeviceResponse>("devices/register", request);
            return response;
        }

        /// <summary>
        /// Sends no body. The result is the server's integer reply, or 0 when the call fails.
        /// </summary>
        public static async Task<int> AssignScreenToChannelAsync(int channelId, string uid)
        {
            var response = await Post<int>($"player/channel/{channelId}/assign/{uid}", null);

            return response;
        }

        public static async Task<SchedulesForChannel> GetSchedulesForChannelAsync(int channelId)
        {
            var response = await Get<SchedulesForChannel>($"schedules/channel/{channelId}");

            return response;
        }

        public static async Task<int> LogInfo(DeviceLogRequest request)
        {
            // Uses PostWithoutLogging, which treats only 401 as unauthorized and logs nothing, so
            // device logging neither relogs on other errors nor produces log traffic of its own.
            var response = await PostWithoutLogging<int>($"devicelog/log", request);
            return response;
        }

        public static async Task<bool> LogPlaylistForDevice(int deviceId, int playlistId)
        {
            var response = await Post<bool>($"devicelog/device/{deviceId}/playlist/{playlistId}", null);

            return response;
        }

        /// <summary>
        /// Errors other than a repeated 401 are only logged, so completing does not show that the
        /// command was removed.
        /// </summary>
        public static async Task RemoveDeviceCommand(int deviceId, int commandId)
        {
            await Delete($"player/commands/{deviceId}/command/{commandId}");
        }

        /// <summary>
        /// Posts the answer to the same path that RemoveDeviceCommand deletes, and returns false on
        /// failure.
        /// </summary>
        public static async Task<bool> DeviceQueryAnswer(int deviceId, int commandId, string response)
        {
            var result = await Post<bool>($"player/commands/{deviceId}/command/{commandId}", new QueryAnswerDto()
            {
                Response = response
            });

            return result;
        }

        public static async Task<List<PreviewPresentationResponse>> GetPreviewPresentations()
        {
            var response = await Get<List<PreviewPresentationResponse>>("presentations/all");
            return response;
        }

        /// <summary>
        /// With no channel given, the path becomes dsplayer/{deviceId}/channel/0.
        /// </summary>
        public static async Task<DeviceInfoDto> GetDeviceInfo(int deviceId, int channelId = 0)
        {
            var response = await Get<DeviceInfoDto>($"dsplayer/{deviceId}/channel/{channelId}");
            return response;
        }

        public static async Task<bool> LogVideoError(LogVideoErrorCommand command)
        {
            return await Post<bool>("videoerrorlog", command);
        }

        /// <summary>
        /// Only a non-empty token marks the device as logged in and is saved. A failed login throws
        /// from LoginAsync before that point, and the exception leaves the calling wrapper instead
        /// of becoming a default result.
        /// </summary>
        public static async Task Relogin()
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                Log.Warning("Trying to relogin but without username/password");
                Settings.Default.Username = DemoUsername;
                Settings.Default.Password = DemoPassword;
            }
                
            var result = await DataProvider.LoginAsync(Settings.Default.Username, Settings.Default.Password);
            
            if (!string.IsNullOrEmpty(result?.access_token))
            {
                Settings.Default.IsLoggedIn = true;
                Settings.Default.Token = result.access_token;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Retries only once: if the repeated call also gets a 401, UnauthorizedException reaches
        /// the caller. Post, PostWithoutLogging and Delete below follow the same pattern.
        /// </summary>
        public static async Task<T> Get<T>(string url)
        {
            try
            {
                return await Client.Get<T>(url);
            }
            catch (UnauthorizedException)
            {
                await Relogin();
                return await Client.Get<T>(url);
            }
        }

        public static async Task<T> Post<T>(string url, object request)
        {
            try
            {
                return await Client.Post<T>(url, request);
            }
            catch (UnauthorizedException)
            {
                await Relogin();
                return await Client.Post<T>(url, request);
            }
        }

        public static async Task<T> PostWithoutLogging<T>(string url, object request)
        {
            try
            {
                return await Client.PostWithoutLogging<T>(url, request);
            }
            catch (UnauthorizedException)
            {
                await Relogin();
                return await Client.PostWithoutLogging<T>(url, request);
            }
        }

        public static async Task Delete(string url)
        {
            try
            {
                await Client.Delete(url);
            }
            catch (UnauthorizedException)
            {
                await Relogin();
                await Client.Delete(url);
            }
        }
    }

    /// <summary>
    /// Body for RegisterDeviceAsync. The reply carries the device Id.
    /// </summary>
    public class RegisterDeviceRequest
    {
        public string Name { get; set; }
        public string Uid { get; set; }
        public DevicePlatform Platform { get; set; }
        public string PlayerVersion { get; set; }
        public string DeviceInfo { get; set; }
    }

    public class RegisterDeviceResponse
    {
        public int Id { get; set; }

        public RegisterDeviceResponse()
        {
        }
    }
}
