/*
 * Edits configuration-style files in place. Each public operation takes a file-scope string and
 * resolves it to concrete paths through DecodeFileScope. It then rewrites every existing file that
 * contains a match and logs the change as one line in a sibling ".replace" file through
 * WriteChangeFile. The text, case-insensitive text and regex operations rewrite raw file content,
 * while SettingReplace edits one <setting> element of an XML configuration document. Every
 * operation returns a JSON array of the paths it actually changed, and MonitoringTimers builds on
 * SettingReplace to persist a timer value and apply it to the running settings at once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Dorrinex.ServiceFoundation.IO;
using Newtonsoft.Json;
using Static = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Static;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls; all state lives in the files
    /// themselves and their .replace logs.
    /// </summary>
    internal class ConfigChanger
    {
        /// <summary>
        /// Turns a comma-separated scope such as "WildCardFiles,*.config" into paths. The first
        /// item names a ConfigFileScope value, matched case-insensitively, and the remaining items
        /// are arguments. WildCardFiles, WildCardFilesRecurse and AppConfigAndDirectory read the
        /// second item, so they need one, while FullNames takes every item after the first. Only
        /// AppConfig paths are checked for existence here, so callers test each path with
        /// File.Exists.
        /// </summary>
        private string[] DecodeFileScope(string fileScope)
        {
            string[] files = new string[0];
            string[] descr = fileScope.Split(new[] {','});

            var scope = ConfigFileScope.FullNames;

            // An unknown scope name aborts the whole operation here before any file is touched;
            // the initial value of scope is always overwritten by TryParse.
            if (!Enum.TryParse(descr[0], true, out scope))
            {
                throw new ApplicationException($"ConfigFileScope {descr[0]} not found");
            }

            // Relative names and patterns resolve against the entry assembly's directory, not the
            // process working directory, so a service started from another folder still finds its
            // files.
            var exeDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            List<string> temp = new List<string>();
            switch (scope)
            {
                case ConfigFileScope.AllConfigs:
                    files = Directory.GetFiles(exeDirectory,"*.config");
                    break;
                case ConfigFileScope.AppConfig:
                    // When the application configuration file does not exist, the result stays
                    // empty rather than holding a missing path.
                    if(File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
                        files = new []{AppDomain.CurrentDomain.SetupInformation.ConfigurationFile};
                    break;
                case ConfigFileScope.WildCardFiles:
                    files = Directory.GetFiles(exeDirectory, descr[1]);
                    break;
                case ConfigFileScope.FullNames:
                    // Example: "FullNames,a.config,C:\cfg\b.config" yields the executable
                    // directory joined with a.config, followed by C:\cfg\b.config unchanged.
                    foreach (string file in descr.Skip(1))
                    {
                        if (Path.IsPathRooted(file))
                        {
                            temp.Add(file);
                        }
                        else
                        {
                            temp.Add(Path.Combine(exeDirectory, file));
                        }
                    }
                    files = temp.ToArray();
                    break;
                case ConfigFileScope.AppConfigAndDirectory:
                    if(File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
                        temp.Add(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    // The second item is joined to the executable directory, so
                    // "AppConfigAndDirectory,Plugins" searches the Plugins folder beside the
                    // executable; the application config comes first when it exists.
                    temp.AddRange(DirectoryHelper.FindFiles(Path.Combine(exeDirectory,descr[1]), "*.config"));
                    files = temp.ToArray();
                    break;
                case ConfigFileScope.AllConfigsRecurse:
                    files = DirectoryHelper.FindFiles(exeDirectory, "*.config");
                    break;
                case ConfigFileScope.WildCardFilesRecurse:
                    files = DirectoryHelper.FindFiles(exeDirectory, descr[1]);
                    break;
                case ConfigFileScope.LocalGatewayDataset:
                    // Always a single path under the scheduler data path; whether the file exists
                    // is left to the caller.
                    files = new[] { Path.Combine( Dorrinex.ServiceFoundation.LegacyApplicationHelper.ConfigValues.SchedulerDataPath, @"LMQ\LocalData", "LocalGatewayDataset.xml")};
                    break;
                case ConfigFileScope.UserConfig:
                    // Only the file path of the per-user configuration is taken; callers check
                    // whether that file exists.
                    var userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    files = new[] { userConfig.FilePath};
                    break;
            }

            // Tracing stops after ten paths: current starts at 1 and the break fires once it
            // passes 10, so 25 matches log 1/25 through 10/25 while all 25 are still returned.
            if (files.Length > 0)
            {
                int total = files.Length;
                int current = 1;
                foreach (string file in files)
                {
                    Static.TraceInformation($"DecodeFileScope -> File found ({current}/{total}) {GetTraceInfoForFile(file)}");
                    if (++current > 10)
                        break;
                }
            }
            else
            {
                // With nothing matched, the trace lists the candidate locations and whether each
                // exists, which shows why the scope came up empty.
                Static.TraceInformation($"DecodeFileScope -> No file found. Current config:");
                Static.TraceInformation($"- Exe CurrentDir: {exeDirectory}");
                Static.TraceInformation($"- {GetTraceInfoForFile(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)}");
                Static.TraceInformation($"- {GetTraceInfoForFile(Path.Combine( Dorrinex.ServiceFoundation.LegacyApplicationHelper.ConfigValues.SchedulerDataPath, @"LMQ\LocalData", "LocalGatewayDataset.xml"))}");
                var userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                Static.TraceInformation($"- {GetTraceInfoForFile(userConfig.FilePath)}");
            }

            return files;
        }

        /// <summary>
        /// Formats one trace line as "name: full path (Exists True/False)"; FileInfo does not
        /// require the file to exist, so missing paths are reported rather than throwing.
        /// </summary>
        private string GetTraceInfoForFile(string filePath)
        {
            var info = new FileInfo(filePath);

            StringBuilder sb = new StringBuilder();
            sb.Append(info.Name + ": ");
            sb.Append(filePath);
            sb.Append($" (Exists {info.Exists})");

            return sb.ToString();
        }

        /// <summary>
        /// Records each change as one line in a log next to the edited file, named from the file
        /// name without its last extension plus ".replace": for App.exe.config that is
        /// App.exe.replace. Existing logs are appended to, so the changes made to a file accumulate
        /// in order.
        /// </summary>
        private static void WriteChangeFile(string file, string changeEntry)
        {
            changeEntry += Environment.NewLine;

            var name = Dorrinex.ServiceFoundation.IO.PathHelper.MakeFileNameInSameDirectory(file,
                Path.GetFileNameWithoutExtension(file) + ".replace");

            if (File.Exists(name))
            {
                File.AppendAllText(name, changeEntry);
            }
            else
            {
                File.WriteAllText(name, changeEntry);
            }
        }


        /// <summary>
        /// Replaces every occurrence of search with replace, exactly and case-sensitively
        /// (ordinal), in each resolved file. Identical search and replace return the literal "{}"
        /// without touching any file. Otherwise the result is a JSON array of changed paths, such
        /// as ["C:\\svc\\App.exe.config"], and files without the text are not rewritten.
        /// </summary>
        public string TextReplace(string fileScope, string search, string replace)
        {
            Static.TraceInformation($"TextReplace({fileScope}, {search}, {replace})");

            if (search == replace)
                return "{}";

            List<string> replacementDone = new List<string>();
            foreach (string file in DecodeFileScope(fileScope))
            {
                Static.TraceInformation($"TextReplace {file}");

                if (File.Exists(file))
                {
                    Static.TraceInformation($"TextReplace -> file exists");

                    string text = File.ReadAllText(file);

                    Static.TraceInformation($"TextReplace -> file loaded");

                    if (text.Contains(search))
                    {
                        Static.TraceInformation($"TextReplace -> file contains {search}");

                        text = text.Replace(search, replace);

                        Static.TraceInformation($"TextReplace -> text replaced by {replace}");

                        // The file is rewritten before the log entry is added, and no exception is
                        // caught in this loop, so an I/O failure stops the remaining files.
                        File.WriteAllText(file, text);

                        Static.TraceInformation($"TextReplace -> file saved");

                        // The entry format is "replace:", then search, five equals signs, then
                        // replace, e.g. replace:localhost=====server01.
                        string changeEntry = "replace:" + search + "=====" + replace;

                        WriteChangeFile(file, changeEntry);

                        Static.TraceInformation($"TextReplace -> replace file saved");

                        replacementDone.Add(file);
                    }
                    else
                    {
                        Static.TraceInformation($"TextReplace -> text '{search}' not found in file");
                    }
                }
                else
                {
                    Static.TraceInformation($"TextReplace -> file does not exist");
                }
            }

            return JsonConvert.SerializeObject(replacementDone.ToArray());
        }

        /// <summary>
        /// Follows the same flow as TextReplace but matches search regardless of case; the change
        /// is logged with the same "replace:" tag, so the log does not distinguish the two
        /// operations.
        /// </summary>
        public string TextReplaceIgnoreCase(string fileScope, string search, string replace)
        {
            Static.TraceInformation($"TextReplaceIgnoreCase({fileScope}, {search}, {replace})");

            if (search == replace)
                return "{}";

            List<string> replacementDone = new List<string>();
            foreach (string file in DecodeFileScope(fileScope))
            {
                Static.TraceInformation($"TextReplaceIgnoreCase {file}");

                if (File.Exists(file))
                {
                    Static.TraceInformation($"TextReplaceIgnoreCase -> file exists");

                    string text = File.ReadAllText(file);

                    Static.TraceInformation($"TextReplaceIgnoreCase -> file loaded");

                    // A pre-check on lowercased copies, so files without a match are neither
                    // rewritten nor logged.
                    if (text.ToLower().Contains(search.ToLower()))
                    {
                        Static.TraceInformation($"TextReplaceIgnoreCase -> file contains {search}");

                        // Regex.Escape makes search match literally, and doubling every "$" keeps
                        // the replacement literal too: replace "a$1" becomes "a$$1", which inserts
                        // "a$1" rather than a capture group.
                        text = Regex.Replace(text, Regex.Escape(search), replace.Replace("$","$$"), RegexOptions.IgnoreCase);

                        Static.TraceInformation($"TextReplaceIgnoreCase -> text replaced by {replace}");

                        File.WriteAllText(file, text);

                        Static.TraceInformation($"TextReplaceIgnoreCase -> file saved");

                        string changeEntry = "replace:" + search + "=====" + replace;

                        WriteChangeFile(file, changeEntry);

                        Static.TraceInformation($"TextReplaceIgnoreCase -> replace file saved");

                        replacementDone.Add(file);
                    }
                    else
                    {
                        Static.TraceInformation($"TextReplaceIgnoreCase -> text '{search}' not found in file");
                    }
                }
                else
                {
                    Static.TraceInformation($"TextReplaceIgnoreCase -> file does not exist");
                }
            }

            return JsonConvert.SerializeObject(replacementDone.ToArray());
        }

        /// <summary>
        /// Applies search as a regular expression that is case-insensitive and multiline, so ^ and
        /// $ match at each line break, and replace may use substitutions such as $1. Files with no
        /// match are skipped without a trace line.
        /// </summary>
        public string RegexReplace(string fileScope, string search, string replace)
        {
            Static.TraceInformation($"RegexReplace({fileScope}, {search}, {replace})");

            if (search == replace)
                return "{}";

            List<string> replacementDone = new List<string>();

            string[] files = DecodeFileScope(fileScope);

            // Built once before the loop, so an invalid pattern throws ArgumentException before
            // any file is read or changed.
            Regex regex = new Regex(search, RegexOptions.Compiled | RegexOptions.IgnoreCase|
                                                    RegexOptions.Multiline);
            Static.TraceInformation($"RegexCompiled '{search}'");

            foreach (string file in files)
            {
                Static.TraceInformation($"RegexReplace {file}");

                if (File.Exists(file))
                {
                    Static.TraceInformation($"RegexReplace -> file exists");

                    string text = File.ReadAllText(file);

                    Static.TraceInformation($"RegexReplace -> file loaded");

                    // The match collection only supplies the count that decides whether to
                    // rewrite; Replace then makes its own pass over the text.
                    var matches = regex.Matches(text);

                    Static.TraceInformation($"RegexReplace -> {matches.Count} matches found");

                    if (matches.Count > 0)
                    {
                        text = regex.Replace(text, replace);

                        Static.TraceInformation($"RegexReplace -> all matched replaced with '{replace}'");

                        File.WriteAllText(file, text);

                        Static.TraceInformation($"RegexReplace -> file saved");

                        string changeEntry = "regex:" + search + "=====" + replace;

                        WriteChangeFile(file, changeEntry);

                        Static.TraceInformation($"RegexReplace -> replace file saved");

                        replacementDone.Add(file);
                    }
                }
                else
                {
                    Static.TraceInformation($"RegexReplace -> file does not exist");
                }
            }

            return JsonConvert.SerializeObject(replacementDone.ToArray());
        }

        /// <summary>
        /// Edits an XML configuration file as a document: it finds
        /// configuration/&lt;typeofsettings&gt;/&lt;section&gt;/setting elements whose name
        /// attribute equals name and sets the child &lt;value&gt; of the first one. There is no
        /// equality shortcut, so writing the current value still saves the file and logs a change.
        /// </summary>
        public string SettingReplace(string fileScope, string typeofsettings, string section, string name, string newvalue)
        {
            Static.TraceInformation($"SettingReplace({fileScope}, {typeofsettings}, {section}, {name}, {newvalue})");

            List<string> replacementDone = new List<string>();
            foreach (string file in DecodeFileScope(fileScope))
            {
                Static.TraceInformation($"SettingReplace {file}");
                if (File.Exists(file))
                {
                    Static.TraceInformation($"SettingReplace -> file exists");
                    try
                    {
                        var doc = XDocument.Load(file);
                        Static.TraceInformation($"SettingReplace -> file loaded");
                        Static.TraceInformation("SettingReplace -> searching for settings 'configuration->" + typeofsettings + "->" + section + "->setting' with name=" + name);
                        // The query is lazy and re-evaluated by Any, Count and FirstOrDefault;
                        // with duplicate settings only the first is changed, although the trace
                        // counts all of them.
                        var settings = doc.Elements("configuration")
                            .Elements(typeofsettings)
                            .Elements(section)
                            .Elements("setting").Where(el => (string) el.Attribute("name") == name);
                        if (settings.Any())
                        {
                            Static.TraceInformation($"SettingReplace -> {settings.Count()} setting found");
                            // SetElementValue replaces the content of the <value> child, or adds
                            // that child if it is missing.
                            settings.FirstOrDefault().SetElementValue("value", newvalue);
                            Static.TraceInformation($"SettingReplace -> <value> of first setting replaced by '{newvalue}'");
                            // Saving goes through XDocument, so the layout of the whole file may
                            // change, not just the edited value.
                            doc.Save(file);
                            Static.TraceInformation($"SettingReplace -> file saved");
                            // Logged as, for example, "setting:Some.Settings Timer=====60";
                            // typeofsettings is not recorded.
                            string changeEntry = "setting:" + section + " " + name + "=====" + newvalue;
                            WriteChangeFile(file, changeEntry);
                            Static.TraceInformation($"SettingReplace -> replace file saved");
                            replacementDone.Add(file);
                        }
                        else
                        {
                            Static.TraceInformation($"SettingReplace -> setting not found");
                        }
                    }
                    catch (Exception e)
                    {
                        Static.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.ToString());
                    }
                }
                else
                {
                    Static.TraceInformation($"SettingReplace -> file does not exist");
                }
            }

            return JsonConvert.SerializeObject(replacementDone.ToArray());
        }

        /// <summary>
        /// Persists a timer setting into the userSettings section of the application config for
        /// this assembly's Settings class, then applies it to the in-memory settings.
        /// </summary>
        public string MonitoringTimers(string name, string value)
        {
            var replaceResult = SettingReplace("AppConfig", "userSettings",
                "Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties.Settings", name, value);

            // value must parse as an int, or FormatException is thrown after the file has already
            // been saved; name must also be a defined setting for the indexer to accept it.
            Properties.Settings.Default[name] = int.Parse(value);

            return replaceResult;
        }
    }
}
