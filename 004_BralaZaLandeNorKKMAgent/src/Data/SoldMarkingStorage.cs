/*
 * Keeps the set of sold marking codes in memory and mirrors it to a JSON array file under Data,
 * relative to the working directory. The constructor creates the folder and an empty file if
 * needed and then loads the codes. IsSold and Add share one lock, and each new code rewrites the
 * whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class SoldMarkingStorage
    {
        private readonly HashSet<string> _soldCodes;

        private readonly string _filePath =
            "Data/sold_markings.json";

        private readonly object _lock =
            new object();

        public SoldMarkingStorage()
        {
            if (!Directory.Exists("Data"))
                Directory.CreateDirectory("Data");

            if (!File.Exists(_filePath))
                File.WriteAllText(_filePath, "[]");

            string json = File.ReadAllText(_filePath);

            // A file holding JSON null yields an empty list; malformed JSON throws from the
            // constructor.
            List<string> codes =
                JsonConvert
                    .DeserializeObject<List<string>>(json)
                ?? new List<string>();

            _soldCodes =
                new HashSet<string>(
                    codes.Select(Normalize)
                );
        }

        public bool IsSold(string markingCode)
        {
            lock (_lock)
            {
                return _soldCodes.Contains(
                    Normalize(markingCode)
                );
            }
        }

        public void Add(string markingCode)
        {
            lock (_lock)
            {
                string normalized =
                    Normalize(markingCode);

                // A code already present after normalising returns early, so the file is not
                // rewritten.
                if (_soldCodes.Contains(normalized))
                    return;

                _soldCodes.Add(normalized);

                Save();
            }
        }

        private void Save()
        {
            File.WriteAllText(
                _filePath,
                JsonConvert.SerializeObject(
                    _soldCodes.ToList(),
                    Newtonsoft.Json.Formatting.Indented
                )
            );
        }

        private string Normalize(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return code;

            return code
                .Trim()
                .Replace(@"\u001d",
                    ((char)29).ToString())
                .Replace(@"\u001D",
                    ((char)29).ToString());
        }
    }
}
