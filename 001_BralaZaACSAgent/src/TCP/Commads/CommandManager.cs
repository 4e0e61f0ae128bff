/*
 * Turns incoming command strings into command objects and runs them. On first use it scans its own
 * assembly for CommandBase subclasses in the command namespace. It maps each one's CommandToken
 * constant to its type. A string of the form token?a=1&b=2 is split into the token and a parameter
 * dictionary, and a fresh instance of the mapped type is executed with it. When the token is not
 * registered but the whole string parses as a decimal, it is treated as a barcode for
 * AddBarcodeToLocalDBCommand instead.
 */
using BralaZa.ACSAgent.Log;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;


namespace BralaZa.ACSAgent.TCP.Commads
{
    class CommandManager
    {
        private static CommandManager _current;
        /// <summary>
        /// Token to command type. The capacity is only an initial size.
        /// </summary>
        private Dictionary<string, Type> _commandsMap = new Dictionary<string, Type>(2);

        private CommandManager()
        {
            var commandNamespace = "BralaZa.ACSAgent.TCP.Commads";

            //получаем команды из текущей сборки реализующие CommandBase и читаем их поля CommandToken формируем мапу
            var types = Assembly.GetExecutingAssembly().GetTypes().
                Where(t => t.IsClass && t.Namespace == commandNamespace && t.IsSubclassOf(typeof(CommandBase))).ToList();
            // If any command class lacks the field, this constructor throws and Current cannot be
            // obtained.
            types.ForEach(t => RegisterCommand(t));
        }

        private void RegisterCommand(Type commandType)
        {
            // Only a public field is found. GetRawConstantValue requires it to be a const, and a
            // readonly static field throws here. A repeated token overwrites the type registered
            // before it.
            var field = commandType.GetField("CommandToken");
            if (field == null)
            {
                throw new ArgumentNullException("CommandToken", "В классе комманды отсутсвует обязательное поле");
            }
            var token = field.GetRawConstantValue().ToString();
            _commandsMap[token] = commandType;
            ACSAgentLog.Logger.Debug("Зарегистрированна комманда: {0} обработчик: {1}", token, commandType.FullName);

        }

        #region Singleton

        public static CommandManager Current
        {
            get
            {
                if (_current == null)
                {
                    // This is built lazily on first access and kept for the life of the process.
                    _current = new CommandManager();
                }
                return _current;
            }
        }

        #endregion Singleton    

        internal void ExecuteCommand(string dataStr)
        {
            ACSAgentLog.Logger.Info("Выполнение  комманды: {0} ...", dataStr);
            StringDictionary parameters;
            var commandToExecute = GetCommand(dataStr, out parameters);
            if (commandToExecute != null)
            {
                // An exception from the command propagates to the caller, and "Комманда выполнена"
                // is not logged.
                commandToExecute.Execute(parameters);
                ACSAgentLog.Logger.Info("Комманда выполнена!");
            }
        }

        /// <summary>
        /// получает Command string[0] и Parameters string[1]
        /// </summary>
        /// <param name="commandString"></param>
        /// <returns></returns>
        private CommandBase GetCommand(string commandString, out StringDictionary parametersDictionary)
        {
            CommandBase result = null;
            parametersDictionary = new StringDictionary();

            // Example: "open?door=1" gives ["open", "door=1"]. A second '?' makes three parts, so
            // no parameters are parsed.
            var splitedCommand = commandString.Split('?');
            if (splitedCommand.Length == 0)
            {
                return null;
            }

            var commandToken = splitedCommand[0].Trim();
            ACSAgentLog.Logger.Debug("Распознание комманды: {0} ...", commandToken);
            if (_commandsMap.Keys.Contains(commandToken) && _commandsMap[commandToken] != null)
            {
                var commandType = _commandsMap[commandToken];
                if (commandType != null)
                {
                    result = (CommandBase)Activator.CreateInstance(commandType); //return var instanceand cast to base type
                    ACSAgentLog.Logger.Debug("Комманда {0} создана для входящего токена {1}.", commandType.FullName, commandToken);

                    if (splitedCommand.Length == 2)
                    {
                        ParseParameters(parametersDictionary, splitedCommand);//parse parameters
                    }
                    else
                    {
                        // The command is still returned, with an empty dictionary, when there is
                        // no '?' or more than one.
                        ACSAgentLog.Logger.Error("Параметры комманды отсутсвуют.");
                    }
                }
            }
            else
            {
                decimal barcode;

                // The whole string is parsed, not just the token. The barcode parameters are
                // filled here because no '?' part is expected.
                if (decimal.TryParse(commandString, out barcode))
                {
                    parametersDictionary.Add("Number", barcode.ToString());
                    // The key stays valid for KeyValidPeriod minutes from now. Both dates are
                    // written in the current culture's format.
                    parametersDictionary.Add("DateTill", string.Format("{0}", DateTime.Now.AddMinutes(Data.SettingsData.Instant.KeyValidPeriod)));
                    parametersDictionary.Add("IsActive", "1");
                    parametersDictionary.Add("DateFrom", string.Format("{0}", DateTime.Now));
                    return (CommandBase)Activator.CreateInstance(typeof(AddBarcodeToLocalDBCommand));
                }

                ACSAgentLog.Logger.Error("Комманда {0} не зарегистрирована.", commandToken);
            }

            return result;
        }

        /// <summary>
        /// Parse parameters of command formate for request: http://host/token?Param1=value1&amp;Param2=value2...&amp;Paramn=valuen.
        /// </summary>
        /// <param name="parametersDictionary"></param>
        /// <param name="commandAndParams"></param>
        private static void ParseParameters(StringDictionary parametersDictionary, string[] commandAndParams)
        {
            ACSAgentLog.Logger.Debug("Параметры комманды {0}", commandAndParams[1]);
            // Each key=value pair is separated by '&'.
            var parametersPairs = commandAndParams[1].Split('&');
            if (parametersPairs.Length == 0)
            {
                parametersPairs = new string[] { commandAndParams[1] };
            }

            foreach (string p in parametersPairs)
            {
                var pair = p.Split('=');
                var key = p;//if no value -> param=, if no value no '='
                var value = string.Empty;
                // Example: "a=b=c" splits into three parts, so the key is the whole "a=b=c" with
                // an empty value. "flag" gives key "flag" and value "".
                if (pair.Length == 2)
                {
                    key = pair[0];
                    value = pair[1];
                }
                else if (pair.Length == 1)
                {
                    key = pair[0];
                }
                // StringDictionary ignores key case and throws on a repeated key, so "A=1&a=2"
                // fails here.
                parametersDictionary.Add(key, value);
                ACSAgentLog.Logger.Debug("Параметр: {0} значение: {1} распознаны", key, value);
            }
        }
    }
}
