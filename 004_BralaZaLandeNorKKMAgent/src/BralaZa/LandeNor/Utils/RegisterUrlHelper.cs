/*
 * Reserves an HTTP URL for the current Windows user through netsh. The current reservation list is
 * read first, and an elevated netsh add urlacl is launched only when the URL is not found in it.
 * Failures in either step are written to the agent log rather than thrown, so callers carry on
 * even when no reservation was made.
 */
using BralaZa.LandeNor.KKMAgent;
using System;
using System.Diagnostics;

namespace BralaZa.LandeNor.Utils
{
    /// <summary>
    /// Резервирование URL HTTP-сервера агента ККМ (netsh http urlacl); ошибки пишутся в журнал агента ККМ.
    /// </summary>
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
                    // The output is read to the end before waiting for exit, so a full output pipe
                    // cannot stall the child process.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // This is a plain substring test over the whole listing, so any entry that
                    // contains url counts as registered.
                    return output.Contains(url);
                }
            }
            catch (Exception exception)
            {
                KKMAgentLog.Logger.Error(exception,
                    "Не удалось проверить регистрацию URL-резервирования (netsh http show urlacl) для {0}", url);
                // Returning false on failure makes RegisterUrlIfNeeded attempt the add.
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

                    Process.Start(psi)?.WaitForExit();
                }
            }
            catch (Exception exception)
            {
                KKMAgentLog.Logger.Error(exception,
                    "Не удалось добавить URL-резервирование (netsh http add urlacl) для {0}. Возможно, недостаточно прав. Зарегистрируйте резервирование вручную.",
                    url);
            }
        }

        private static string QuoteArgument(string value)
        {
            // Double quotes are removed rather than escaped, and null becomes an empty quoted
            // string.
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
    }
}
