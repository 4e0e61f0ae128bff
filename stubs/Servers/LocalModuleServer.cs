// Stand-in for the marking system's local module (LM ChZ), which the cash agent calls through
// HonestSignHelper (/api/v1/status, /api/v1/init, /api/v1/cis/outCheck, Basic auth); not the real
// module: no sync with the national service, no crypto check.
// Run: mono Servers.exe LocalModuleServer http://127.0.0.1:<port>/ <registry.json>
//
// The registry file is re-read on every request:
// {
//   "login": "admin", "password": "admin",   // the Basic auth credentials every call must carry
//   "codes": {                               // key: the code's cis (its first 31 characters)
//     "010460000000001721abcdefghijklm": {
//       "found": true, "valid": true, "isBlocked": false, "sold": false, "realizable": true,
//       "utilised": true, "verified": true, "expireDate": "2030-01-01T00:00:00"
//     }
//   }
// }
// The module starts "not_configured"; POST /api/v1/init with a non-empty token makes it "ready".
// Until then outCheck is refused. A registered code's found and valid default to true, other
// fields are sent as written; an unknown cis answers found=false, valid=true.
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class LocalModuleServer : StubServer
    {
        string status = "not_configured";

        public string Token { get; private set; }

        public LocalModuleServer(string prefix, string dataFile) : base(prefix, dataFile) { }

        protected override string Handle(HttpListenerRequest request, string body, ref int code)
        {
            var data = ReadData();
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(
                data.Value<string>("login") + ":" + data.Value<string>("password")));
            if (request.Headers["Authorization"] != expected)
            {
                code = 401;
                return Json(new { error = "unauthorized" });
            }

            switch (request.Url.AbsolutePath.TrimEnd('/'))
            {
                case "/api/v1/status":
                    return Json(new { status });
                case "/api/v1/init":
                    string token = request.HttpMethod == "POST" ? JObject.Parse(body).Value<string>("token") : null;
                    if (string.IsNullOrEmpty(token))
                    {
                        code = 400;
                        return Json(new { error = "token is required" });
                    }
                    Token = token;
                    status = "ready";
                    return Json(new { status });
                case "/api/v1/cis/outCheck":
                    if (status != "ready")
                    {
                        code = 503;
                        return Json(new { error = "module is " + status });
                    }
                    string cis = request.QueryString["cis"] ?? "";
                    var registry = data["codes"] as JObject ?? new JObject();
                    var state = new JObject { ["cis"] = cis, ["found"] = registry[cis] != null, ["valid"] = true };
                    if (registry[cis] is JObject entry) state.Merge(entry);
                    return Json(new
                    {
                        code = 0,
                        description = "ok",
                        reqId = Guid.NewGuid().ToString(),
                        reqTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        codes = new[] { state }
                    });
                default:
                    code = 404;
                    return Json(new { error = "unknown path " + request.Url.AbsolutePath });
            }
        }
    }
}
