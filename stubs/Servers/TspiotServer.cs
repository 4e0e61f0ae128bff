// Stand-in for the TS PIOT service (the local marking-code check service the cash agent calls
// through part 005's TspiotEspClient); not the real service: no crypto check, no upstream calls.
// Run: mono Servers.exe TspiotServer http://127.0.0.1:<port>/ <registry.json>
//
// The registry file is re-read on every request, so it may be edited while the server runs:
// {
//   "emergency": false,          // true: every check answers HTTP 203 (emergency mode)
//   "inst": "1", "version": "1", // optional, echoed as inst/version of each answer
//   "codes": {                   // key: the marking code itself (GS written as \u001d)
//     "0104600000000017215abcdefg\u001d93abcd": {
//       "found": true, "valid": true, "verified": true, "realizable": true, "utilised": true,
//       "isBlocked": false, "sold": false, "grayZone": false,
//       "mrp": 15000, "smp": 12000, "packageQuantity": 1,   // kopecks
//       "expireDate": "2030-01-01T00:00:00", "groupIds": [16]
//     }
//   }
// }
// A registered code's found and valid default to true, other fields are sent as written (missing:
// false/null); an unknown code answers found=false, valid=true. The first check after "emergency"
// is switched off again answers body code 204 (emergency mode over), later ones code 0.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class TspiotServer : StubServer
    {
        bool inEmergency;

        public TspiotServer(string prefix, string dataFile) : base(prefix, dataFile) { }

        protected override string Handle(HttpListenerRequest request, string body, ref int status)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            bool offline = path == "/api/v3/codes/checkoffline";
            if (!offline && path != "/api/v3/codes/check")
            {
                status = 404;
                return Json(new { error = "unknown path " + path });
            }

            var data = ReadData();
            var answer = new JObject
            {
                ["reqId"] = Guid.NewGuid().ToString(),
                ["reqTimestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["inst"] = data.Value<string>("inst") ?? "1",
                ["version"] = data.Value<string>("version") ?? "1"
            };

            if (data.Value<bool?>("emergency") == true)
            {
                inEmergency = true;
                status = 203;
                answer["code"] = 203;
                answer["description"] = "emergency mode";
            }
            else if (inEmergency)
            {
                inEmergency = false;
                answer["code"] = 204;
                answer["description"] = "emergency mode over";
            }
            else
            {
                var registry = data["codes"] as JObject ?? new JObject();
                answer["code"] = 0;
                answer["description"] = "ok";
                answer["isCheckedOffline"] = offline;
                answer["codes"] = new JArray(JObject.Parse(body)["c"].Select(c => State(registry, Decode((string)c["cis"]))));
            }

            return Json(new { codesResponse = new[] { answer } });
        }

        static JObject State(JObject registry, string code)
        {
            var state = new JObject { ["cis"] = code, ["found"] = registry[code] != null, ["valid"] = true };
            if (registry[code] is JObject entry) state.Merge(entry);
            return state;
        }

        // The client sends each char of the code as one byte (Latin-1), Base64-encoded.
        static string Decode(string cis) => new string(Convert.FromBase64String(cis).Select(b => (char)b).ToArray());
    }
}
