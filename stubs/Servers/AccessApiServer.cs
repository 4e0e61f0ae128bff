// Stand-in for the external access-check API the access-control agent (part 001) asks in the
// ExternalApi and MixMode modes: GET <base>/CheckAccessViaACS and <base>/MarkVisit with Basic auth,
// answering {"data":{"items":[...]}}. Not the real service.
// Data file: {"keys":[{"number":"1001","owner":"...","places":[1],"visits":2,"saledService":7}],
//             "openVisits":[{"number":"1001","place":1}]}
// State (visits left, open visits) is kept in memory from the data file; MarkVisit changes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AccessApiServer : StubServer
    {
        const string OpenVisitExists = "Существует открытое посещение по данной карте в данном месте проведения!";

        JArray keys;
        List<Tuple<string, int>> openVisits;

        public AccessApiServer(string prefix, string dataFile) : base(prefix, dataFile) { }

        protected override string Handle(HttpListenerRequest request, string body, ref int status)
        {
            var auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic "))
            {
                status = 401;
                return Json(new { error = "Basic authorization required" });
            }
            if (keys == null)
            {
                var data = ReadData();
                keys = data["keys"] as JArray ?? new JArray();
                openVisits = ((data["openVisits"] as JArray) ?? new JArray())
                    .Select(v => Tuple.Create((string)v["number"], (int)v["place"])).ToList();
            }

            var path = Uri.UnescapeDataString(request.RawUrl.Split('?')[0]).Replace('\\', '/');
            var number = request.QueryString["keyNumber"];
            var isEnter = bool.Parse(request.QueryString["isEnter"] ?? "True");
            int.TryParse(request.QueryString["placeId"], out int place);
            var key = keys.FirstOrDefault(k => (string)k["number"] == number);
            var isOpen = openVisits.Contains(Tuple.Create(number, place));

            if (path.EndsWith("/CheckAccessViaACS"))
            {
                string deny = null;
                if (key == null)
                    deny = "Ключ не найден";
                else if (request.QueryString["placeId"] != null && !key["places"].Values<int>().Contains(place))
                    deny = "Нет доступа в данное место проведения";
                else if (!isEnter)
                    deny = isOpen ? null : "Нет открытого посещения";
                else if (request.QueryString["isNeedOpenedVisit"] == "True")
                    deny = isOpen ? null : "Посещение не открыто";
                else if (isOpen)
                    deny = OpenVisitExists;
                else if ((int)key["visits"] <= 0)
                    deny = "Посещения закончились";
                return Items(new JObject
                {
                    ["checkResult"] = deny == null,
                    ["denyReason"] = deny ?? "",
                    ["saledService"] = key != null ? (int)key["saledService"] : 0,
                    ["place"] = place
                });
            }

            if (path.EndsWith("/MarkVisit"))
            {
                string result;
                var marked = false;
                if (key == null)
                    result = "Ключ не найден";
                else if (!isEnter)
                {
                    marked = openVisits.Remove(Tuple.Create(number, place));
                    result = marked ? "Посещение закрыто" : "Нет открытого посещения";
                }
                else if (isOpen)
                    result = OpenVisitExists;
                else if ((int)key["visits"] <= 0)
                    result = "Посещения закончились";
                else
                {
                    key["visits"] = (int)key["visits"] - 1;
                    openVisits.Add(Tuple.Create(number, place));
                    marked = true;
                    result = "Посещение открыто";
                }
                return Items(new JObject { ["isVisitMarked"] = marked, ["resultDescription"] = result });
            }

            status = 404;
            return Json(new { error = "unknown method " + path });
        }

        static string Items(JObject item)
        {
            return new JObject { ["data"] = new JObject { ["items"] = new JArray(item) } }.ToString();
        }
    }
}
