// Stand-in for the maker's framework assembly (SELBENOR.Foundation.Tools): the command-line parser
// that the application server (004) derives its arguments class from. Written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SELBENOR.Foundation.Tools
{
    /// <summary>
    /// Describes one named value: <c>/name:value</c> or <c>/name=value</c> fills the public field that carries it.
    /// A <c>List&lt;string&gt;</c> field collects each repeat.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueUsageAttribute : Attribute
    {
        public ValueUsageAttribute(string description) { Description = description; }

        public string Description { get; }
        public string Name { get; set; }
        public bool IgnoreCase { get; set; }
        public bool Optional { get; set; }
    }

    /// <summary>
    /// Fills the public fields of the derived class that carry a <see cref="ValueUsageAttribute"/>.
    /// </summary>
    public class CommandLineParser
    {
        /// <summary>
        /// On the derived class: its description for the usage text, and whether <c>@file</c> arguments are read.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class ParserUsageAttribute : Attribute
        {
            public ParserUsageAttribute(string description, bool allowArgumentFiles)
            {
                Description = description;
                AllowArgumentFiles = allowArgumentFiles;
            }

            public string Description { get; }
            public bool AllowArgumentFiles { get; }
        }

        /// <summary>
        /// Parses the arguments into the fields. On an unknown, repeated (single value), malformed or missing
        /// required argument it prints the error and the usage and returns false.
        /// </summary>
        public bool ParseAndContinue(string[] args)
        {
            try
            {
                Parse(args);
                return true;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(GetUsage());
                return false;
            }
        }

        private void Parse(string[] args)
        {
            var usage = GetType().GetCustomAttribute<ParserUsageAttribute>();
            var fields = GetFields();
            var seen = new HashSet<FieldInfo>();
            foreach (var token in Expand(args, usage == null || usage.AllowArgumentFiles, 0))
            {
                string arg = Unquote(token);
                if (arg.Length < 2 || arg[0] != '/')
                    throw new ArgumentException($"Ungültiges Argument: {arg}");
                int sep = arg.IndexOfAny(new[] { ':', '=' });
                string name = sep < 0 ? arg.Substring(1) : arg.Substring(1, sep - 1);
                if (sep < 0 || name.Length == 0)
                    throw new ArgumentException($"Argument ohne Wert: {arg}");
                string value = Unquote(arg.Substring(sep + 1));

                var field = fields.FirstOrDefault(f => string.Equals(f.Value.Name ?? f.Key.Name, name,
                    f.Value.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)).Key;
                if (field == null)
                    throw new ArgumentException($"Unbekanntes Argument: /{name}");

                if (field.FieldType == typeof(List<string>))
                {
                    var list = (List<string>)field.GetValue(this);
                    if (list == null) field.SetValue(this, list = new List<string>());
                    list.Add(value);
                }
                else if (!seen.Add(field))
                    throw new ArgumentException($"Argument mehrfach angegeben: /{name}");
                else
                    field.SetValue(this, value);
                seen.Add(field);
            }

            var missing = fields.Where(f => !f.Value.Optional && !seen.Contains(f.Key)).ToList();
            if (missing.Any())
                throw new ArgumentException("Fehlende Argumente: " +
                                            string.Join(", ", missing.Select(f => "/" + (f.Value.Name ?? f.Key.Name))));
        }

        private static IEnumerable<string> Expand(IEnumerable<string> args, bool allowFiles, int depth)
        {
            foreach (var arg in args)
            {
                if (allowFiles && arg.StartsWith("@"))
                {
                    if (depth > 8) throw new ArgumentException($"Argumentdateien zu tief verschachtelt: {arg}");
                    string path = arg.Substring(1);
                    if (!File.Exists(path)) throw new ArgumentException($"Argumentdatei nicht gefunden: {path}");
                    foreach (var inner in Expand(Tokenize(File.ReadAllText(path)), true, depth + 1))
                        yield return inner;
                }
                else
                    yield return arg;
            }
        }

        /// <summary>Splits on white space outside double quotes; the quotes stay for <see cref="Unquote"/>.</summary>
        private static IEnumerable<string> Tokenize(string text)
        {
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') quoted = !quoted;
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (current.Length > 0) yield return current.ToString();
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            if (quoted) throw new ArgumentException("Nicht geschlossenes Anführungszeichen in der Argumentdatei");
            if (current.Length > 0) yield return current.ToString();
        }

        private static string Unquote(string value)
        {
            return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"'
                ? value.Substring(1, value.Length - 2)
                : value;
        }

        private Dictionary<FieldInfo, ValueUsageAttribute> GetFields()
        {
            return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => new { f, a = f.GetCustomAttribute<ValueUsageAttribute>() })
                .Where(x => x.a != null)
                .ToDictionary(x => x.f, x => x.a);
        }

        /// <summary>The usage text: one line per value with its description.</summary>
        public string GetUsage()
        {
            var usage = GetType().GetCustomAttribute<ParserUsageAttribute>();
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(usage?.Description)) text.AppendLine(usage.Description);
            text.AppendLine("Argumente:");
            foreach (var f in GetFields())
            {
                string name = f.Value.Name ?? f.Key.Name;
                string repeat = f.Key.FieldType == typeof(List<string>) ? " (mehrfach)" : "";
                string optional = f.Value.Optional ? " (optional)" : "";
                text.AppendLine($"  /{name}:<Wert>{repeat}{optional}  {f.Value.Description}");
            }
            if (usage == null || usage.AllowArgumentFiles)
                text.AppendLine("  @<Datei>  liest weitere Argumente aus der Datei");
            return text.ToString();
        }
    }
}
