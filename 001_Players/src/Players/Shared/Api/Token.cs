/*
 * Declares an exception type with no members and the shape of a token response: an access token
 * string and an expires_in count.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using Newtonsoft.Json;
using Serilog;

namespace Players.Shared.Api
{
    public class MissingUsernameException : Exception { }
    
    public class TokenResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}
