using System;

namespace Players.Shared.Api
{
    /// <summary>
    /// Thrown by ApiClient for any non-success status (only 401 in Post2), not just authorization
    /// failures.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
            
        }
    }
}
