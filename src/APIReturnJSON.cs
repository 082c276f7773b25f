using System.Text.Json;
using System.Text.Json.JsonPath;

namespace com.selmelin
{
    /// <summary>
    /// Reads an answer of the clinic-agent API; an answer naming a newer agent version becomes a
    /// VersionException, any other answer passes.
    /// </summary>
    static class APIReturnJSON
    {
        public static void interpret(string resp_json)
        {
            JsonPathSelection jps = new JsonPathSelection(new JsonParser().Parse(resp_json));
            if (jps.SelectNodes("$.Exception.FromVersion").Length > 0 && jps.SelectNodes("$.Exception.ToVersion").Length > 0)
                throw new VersionException(resp_json, null);
        }
    }
}
