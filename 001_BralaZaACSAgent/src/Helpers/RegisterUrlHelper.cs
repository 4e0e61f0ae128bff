/*
 * Reserves an HTTP URL for the current Windows user through netsh. The check lists the existing
 * reservations and looks for the URL text. Only when it is missing does the add command run, under
 * a UAC elevation prompt. Failures in either step are logged rather than thrown.
 */
using BralaZa.ACSAgent.Log;
using System;
using System.Diagnostics;

namespace BralaZa.ACSAgent.Helpers
{
    public static class RegisterUrlHelper
    {
        public static bool IsUrlRegistered(string url)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "netsh",
                    Arguments = "http show urlacl",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    // Reading all of stdout before waiting keeps netsh from blocking on a full
                    // output pipe. The URL counts as registered when its text appears anywhere in
                    // the listing.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output.Contains(url);
                }
            }
            catch (Exception exception)
            {
                ACSAgentLog.Logger.Error(exception,
                    "Не удалось проверить регистрацию URL-резервирования (netsh http show urlacl) для {0}", url);
                // A failed check reports false, so RegisterUrlIfNeeded goes on to attempt the add.
                return false;
            }
        }

        public static void RegisterUrlIfNeeded(string url)
        {
            try
            {
                if (!IsUrlRegistered(url))
                {
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = "netsh",
                        Arguments = "http add urlacl url=" + QuoteArgument(url) + " user=" + QuoteArgument(Environment.UserName),
                        Verb = "runas", // UAC elevation
                        UseShellExecute = true
                    };

                    using (var process = Process.Start(psi))
                    {
                        // With shell execute, Process.Start may return null, and then there is
                        // nothing to wait for.
                        process?.WaitForExit();
                    }
                }
            }
            catch (Exception exception)
            {
                ACSAgentLog.Logger.Error(exception,
                    "Не удалось добавить URL-резервирование (netsh http add urlacl) для {0}. Возможно, недостаточно прав или процесс запущен в неинтерактивной сессии (служба). Зарегистрируйте резервирование вручную для учётной записи службы.",
                    url);
            }
        }

        private static string QuoteArgument(string value)
        {
            // Embedded quotes are dropped, not escaped, and null becomes an empty quoted string:
            // my"url becomes "myurl".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
    }
}
