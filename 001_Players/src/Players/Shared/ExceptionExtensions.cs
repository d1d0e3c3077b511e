/*
 * Logs an exception through Serilog, at Fatal when isFatal is set and Error otherwise, swallowing
 * any failure of the logger itself.
 */
using System;

namespace Players.Shared
{
	public static class ExceptionExtensions
	{
		public static void Log(this Exception ex, string info = null, bool isFatal = false)
		{
            try {

                if (isFatal)
                    Serilog.Log.Fatal(ex, info);
                else
                    Serilog.Log.Error(ex, info);
            }catch (Exception exs) {
			}
		}


	}
}
