/*
 * Carries the source and target versions of an agent upgrade as an exception. One constructor logs
 * the message, parses it as JSON and reads $.Exception.FromVersion and $.Exception.ToVersion from
 * it. The other constructor takes both versions directly, and the message is used only as the
 * exception text.
 */
using System;
using System.Text.Json;
using System.Text.Json.JsonPath;

namespace com.selmelin
{
    class VersionException : Exception
    {
         public string FromVersion = "";
         public string ToVersion = "";

        public VersionException(string message, Exception innerException) : base(message, innerException)
        {
            JsonParser parser = new JsonParser();

            EventWriter.Error("Version Exception: " + message);

            object json = parser.Parse(message);
            JsonPathSelection jps = new JsonPathSelection(json);
            // Note we are selecting generic methods and so casting the return object to it's expected value.
            FromVersion = (string)jps.SelectNodes("$.Exception.FromVersion")[0].Value;
            ToVersion = (string)jps.SelectNodes("$.Exception.ToVersion")[0].Value;
        }
        public VersionException(string message, string FromVersion, string ToVersion ) : base(message)
        {
            this.FromVersion = FromVersion;
            this.ToVersion = ToVersion;
        }
    }
}
