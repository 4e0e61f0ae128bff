using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Файл настроек в формате ini ([Секция], Ключ=Значение). Читается и пишется управляемым кодом,
    /// без профильных функций Windows. Относительный путь берется от текущей папки на момент создания.
    /// </summary>
    public class IniFile
    {
        private static readonly object sync = new object();
        private readonly string path;

        public IniFile(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        //Значение ключа; для отсутствующего ключа - пустая строка
        public string ReadINI(string section, string key)
        {
            lock (sync)
            {
                var lines = ReadLines();
                int index = FindKey(lines, section, key, out _);
                return index < 0 ? String.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        //Записывает значение, заменяя уже существующее; отсутствующая секция добавляется в конец файла
        public void Write(string section, string key, string value)
        {
            lock (sync)
            {
                var lines = ReadLines();
                string line = key + "=" + value;
                int index = FindKey(lines, section, key, out int sectionEnd);
                if (index >= 0)
                    lines[index] = line;
                else if (sectionEnd >= 0)
                    lines.Insert(sectionEnd, line);
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(line);
                }
                File.WriteAllLines(path, lines, Encoding.UTF8);
            }
        }

        public bool KeyExists(string key, string section)
        {
            lock (sync)
            {
                return FindKey(ReadLines(), section, key, out _) >= 0;
            }
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
        }

        //Индекс строки ключа в секции или -1; sectionEnd - индекс строки после последнего значимого элемента секции (-1, если секции нет)
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";"))
                    continue;
                sectionEnd = i + 1;
                int eq = line.IndexOf('=');
                if (eq > 0 && String.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
