/*
 * Builds a name-to-method table from the public methods of plugin DLLs and of four internal types,
 * then runs commands by name through reflection and reports the outcome. Refresh clears the static
 * table and loads plugins first and internal types second, so an internal method replaces a plugin
 * method that has the same key. ExecuteCommand looks up the command name, invokes the method with
 * the command's parameters as strings, wraps the result or error in a small JSON object and sends
 * it through ServiceCalls as a CommandResult. The table is static, so constructing any registry
 * rebuilds it for every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;
using Newtonsoft.Json;
using static Dorrinex.WorkerService.Monitoring.LMGMonitoring.Static;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    /// <summary>
    /// Pairs a method with the object it is invoked on. The instance is created once per Refresh
    /// and shared by every later call.
    /// </summary>
    class Callable
    {
        public Object Instance;
        public MethodInfo Method;
    }

    class CommandRegistry
    {
        private ServiceCalls _api = new ServiceCalls();
        private static string CommandPluginsDirectory = "CommandPlugins";
        /// <summary>
        /// Shared by all registries; keys of the form TypeName.MethodName match regardless of case.
        /// </summary>
        private static Dictionary<string, Callable> _commands = new Dictionary<string, Callable>(StringComparer.InvariantCultureIgnoreCase);

        // Globale Liste der Typnamen 
        static string[] _internalTypes = new[]
        {
            typeof(ConfigChanger).FullName,
            typeof(PluginDownloader).FullName,
            typeof(QueueCommands).FullName,
            typeof(InternalCommands).FullName,
        };

        public CommandRegistry()
        {
            Refresh();
        }

        /// <summary>
        /// Clearing first drops commands whose DLL was removed or skipped, and the order of the two
        /// searches decides which entry wins on a duplicate key.
        /// </summary>
        public static void Refresh()
        {
            _commands.Clear();

            FindPlugins();
            FindInternalCommands();

            foreach (string command in _commands.Keys)
            {
                TraceInformation("{0}  {1}", "CommandRegistry", command);
            }
        }

        public static string PluginDirectory
        {
            get
            {
                // The CommandPlugins folder next to the entry assembly's file.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), CommandPluginsDirectory);
            }
        }

        /// <summary>
        /// Diese Funktion sucht alle extern Plugins heraus und registriert sie in der globalen Tabelle
        /// </summary>
        private static void FindPlugins()
        {
            string dir = PluginDirectory;

            if (!Directory.Exists(dir))
                return;

            foreach (string file in Directory.GetFiles(dir, "*.dll"))
            {
                // Foo.dll is skipped when Foo_update.dll sits next to it. The _update file itself
                // also matches *.dll and is loaded unless it has its own _update sibling.
                if (File.Exists(Path.Combine(dir, Path.GetFileNameWithoutExtension(file) + "_update" + Path.GetExtension(file))))
                {
                    TraceInformation("{0}  {1}", "CommandRegistry ignore updated assembly", file);
                    continue;
                }
                try
                {
                    Assembly a = Assembly.LoadFrom(file);
                    foreach (Type t in a.GetExportedTypes())
                    {
                        // Each exported type needs a public parameterless constructor. The first
                        // type that fails ends the loop for that assembly, and the entries added
                        // before it remain.
                        object o = Activator.CreateInstance(t);

                        foreach (var m in t.GetMethods())
                        {
                            if (m.DeclaringType == t)
                            {   // nur öffentliche Funktionen, die nicht aus den Basisklassen stammen
                                // The key is the last segment of the full type name plus the
                                // method name, so type A.B.Tools with method Run gives
                                // "Tools.Run". Overloads share a key, so only one of them stays.
                                _commands[t.FullName.Split('.').Last() + "." + m.Name] = new Callable() { Instance = o, Method = m };
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Diese Funktion sucht alle internen Plugins heraus und registriert sie in der globalen Tabelle
        /// </summary>
        private static void FindInternalCommands()
        {
            // Type.GetType with a full name and no assembly part resolves only from this assembly
            // or the core library; a type that is not found is skipped.
            foreach (string type in _internalTypes)
            {
                Type t = Type.GetType(type);
                if (t != null)
                {
                    object o = Activator.CreateInstance(t);

                    foreach (var m in t.GetMethods())
                    {
                        if (m.DeclaringType == t)
                        {       // nur öffentliche Funktionen, die nicht aus den Basisklassen stammen
                            _commands[t.FullName.Split('.').Last() + "." + m.Name] = new Callable() { Instance = o, Method = m };
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Diese Funktion führt das Kommando aus, in dem sie im globalen Command Dictionary
        /// die entsprechende Funktion aufruft.
        /// 
        /// Nach der Ausführung wird das Ergebnis ans Rest API gemeldet.
        /// </summary>
        public async Task<bool> ExecuteCommand(Command command)
        {
            string result = "";
            // Set before the lookup, so it holds the current id even when the command is unknown.
            InternalCommands.CommandId = command.CommandId;

            int resultCode = (int)CommandResult.ResultCodes.Success;

            if (!_commands.ContainsKey(command.Name))
            {
                // Reported as CommandNotFound, for example { "description" : " command not found:
                // X" } for a name X.
                result = string.Format("{{ \"description\" : \" command not found: {0}\" }}", command.Name);
                resultCode = (int)CommandResult.ResultCodes.CommandNotFound;
            }
            else
            {
                var callable = _commands[command.Name];
                var parameters = command.Parameters;
                try
                {
                    object[] args;
                    // No parameters, or one empty string, means a call without arguments.
                    // Otherwise each string becomes one argument, so ["5","x"] needs a method with
                    // two compatible parameters, or Invoke throws and the command is reported as
                    // failed.
                    if (parameters == null || (parameters.Count == 1 && parameters[0].Length == 0))
                        args = new object[] { };
                    else
                        args = parameters.ToArray();

                    // The method must return a non-null value, since ToString is called on it.
                    result = callable.Method.Invoke(callable.Instance, args).ToString();

                    // Text that starts with { or [ is embedded as raw JSON. Anything else is
                    // quoted, so "done" becomes { "result" : "done" }.
                    if (!result.StartsWith("{") && !result.StartsWith("["))
                    {
                        result = JsonConvert.ToString(result);
                    }

                    result = string.Format("{{ \"result\" : {0} }}", result);
                }
                catch (Exception ex)
                {
                    // Invoke wraps the method's own exception in a TargetInvocationException, and
                    // unwrapping one level reports the real error.
                    if (ex.InnerException != null)
                        ex = ex.InnerException;

                    result = string.Format("{{ \"description\" : {0} }}", JsonConvert.ToString(ex.ToString()));
                    resultCode = (int) CommandResult.ResultCodes.CommandFailed;
                    Static.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
                }
            }

            // Braces are swapped for brackets before tracing, since TraceInformation is also
            // called with format placeholders.
            TraceInformation(
                $"Result of Command {command.Name} with Id '{command.CommandId}': " +
                $"ResultCode={resultCode} Result={result.Replace("{", "[").Replace("}", "]")}");

            try
            {
                var cResult = new CommandResult()
                {
                    CommandId = command.CommandId,
                    Content = result,
                    ResultCode = resultCode,
                    ProcessedOn = DateTime.Now
                };

                // A failed report is only traced; the command is not retried.
                await _api.CommandResultServiceAsync(cResult);
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
            }

            // Returns true even when the command failed or the report could not be sent; the
            // outcome is carried only in the CommandResult.
            return true;
        }

    }
}
