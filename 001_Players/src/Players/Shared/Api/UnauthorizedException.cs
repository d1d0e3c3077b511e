using System;

namespace Players.Shared.Api
{
    /// <summary>
    /// Thrown by ApiClient when the server answers 401, so DataProvider logs in again and retries.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
            
        }
    }
}
