// Stand-in for FXServer's server.cfg and fxmanifest.lua readers: convars, ensures, ACEs, and resources' script lists.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FivemHost
{
    /// <summary>What server.cfg says: convars (set/setr/sets), ensured resources, add_ace and add_principal.</summary>
    public sealed class ServerConfig
    {
        public string Path { get; private set; } = "";
        public string Folder => System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)) ?? ".";
        public Dictionary<string, string> Convars { get; } = new();
        public HashSet<string> ReplicatedConvars { get; } = new();
        public List<string> Ensured { get; } = new();
        public List<(string Principal, string Object, bool Allow)> Aces { get; } = new();
        public List<(string Child, string Parent)> Principals { get; } = new();
        public List<string> Ignored { get; } = new();

        public static ServerConfig Load(string path)
        {
            var config = new ServerConfig { Path = path };
            foreach (var raw in File.ReadAllLines(path))
            {
                var words = Tokenize(raw);
                if (words.Count == 0)
                {
                    continue;
                }

                var command = words[0].ToLowerInvariant();
                switch (command)
                {
                    case "set" or "setr" or "sets" when words.Count >= 3:
                        config.Convars[words[1]] = string.Join(" ", words.Skip(2));
                        if (command == "setr")
                        {
                            config.ReplicatedConvars.Add(words[1]);
                        }

                        break;
                    case "endpoint_add_tcp" when words.Count >= 2:
                        config.Convars["endpoint_add_tcp"] = words[1];
                        break;
                    case "ensure" or "start" when words.Count >= 2:
                        if (!config.Ensured.Contains(words[1]))
                        {
                            config.Ensured.Add(words[1]);
                        }

                        break;
                    case "add_ace" when words.Count >= 4:
                        config.Aces.Add((words[1], words[2], words[3].ToLowerInvariant() == "allow"));
                        break;
                    case "add_principal" when words.Count >= 3:
                        config.Principals.Add((words[1], words[2]));
                        break;
                    // Every other command lands here and has no effect; exec, for example, makes
                    // FXServer read another config file, but in this stub it is only collected in
                    // Ignored.
                    default:
                        config.Ignored.Add(raw.Trim());
                        break;
                }
            }

            return config;
        }

        /// <summary>Splits a console line into words: quotes group (and are stripped), a word starting with # or // starts a comment.</summary>
        public static List<string> Tokenize(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;
            var hasWord = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                var wordStart = !hasWord && (i == 0 || char.IsWhiteSpace(line[i - 1]));
                if (!inQuotes && wordStart && (c == '#' || (c == '/' && i + 1 < line.Length && line[i + 1] == '/')))
                {
                    break;
                }

                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasWord = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasWord)
                    {
                        words.Add(current.ToString());
                        current.Clear();
                        hasWord = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasWord = true;
                }
            }

            if (hasWord)
            {
                words.Add(current.ToString());
            }

            return words;
        }
    }

    /// <summary>A resource folder and what its fxmanifest.lua lists.</summary>
    public sealed class ResourceManifest
    {
        public string Name { get; init; } = "";
        public string Folder { get; init; } = "";
        public List<string> ClientScripts { get; } = new();
        public List<string> ServerScripts { get; } = new();
        public List<string> Files { get; } = new();

        private static readonly Regex Entry = new(
            @"^\s*(?<key>[A-Za-z_]+)\s*(?:\(\s*)?(?<value>\{(?:[^{}]*)\}|'[^']*'|""[^""]*"")",
            RegexOptions.Multiline);

        private static readonly Regex Quoted = new(@"'([^']*)'|""([^""]*)""");

        public static ResourceManifest Load(string name, string folder)
        {
            var manifest = new ResourceManifest { Name = name, Folder = folder };
            // The manifest is matched with regular expressions instead of being run as Lua, so
            // entries that Lua code builds (variables, loops, function calls) are not seen; a path
            // with a wildcard is kept as written, while FXServer expands such globs.
            var text = Regex.Replace(File.ReadAllText(System.IO.Path.Combine(folder, "fxmanifest.lua")), @"--\[\[.*?\]\]|--[^\n]*", "", RegexOptions.Singleline);
            foreach (Match match in Entry.Matches(text))
            {
                var values = Quoted.Matches(match.Groups["value"].Value)
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
                switch (match.Groups["key"].Value)
                {
                    case "client_script" or "client_scripts":
                        manifest.ClientScripts.AddRange(values);
                        break;
                    case "server_script" or "server_scripts":
                        manifest.ServerScripts.AddRange(values);
                        break;
                    case "shared_script" or "shared_scripts":
                        manifest.ClientScripts.AddRange(values);
                        manifest.ServerScripts.AddRange(values);
                        break;
                    case "file" or "files":
                        manifest.Files.AddRange(values);
                        break;
                }
            }

            return manifest;
        }
    }
}
