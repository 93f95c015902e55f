// Stand-in for FiveM's per-machine script runtimes: one AssemblyLoadContext per machine (the server, each player's client).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;

namespace FivemHost
{
    /// <summary>
    /// One machine: its own load context with its own copy of CitizenFX.Core (and of the served Newtonsoft.Json) and
    /// the resources' assemblies. The host talks to it only with strings, through CitizenFX.Core.HostBridge.
    /// </summary>
    internal sealed class MachineContext
    {
        private static readonly HashSet<string> FrameworkAssemblies = FindFrameworkAssemblies();

        private readonly LoadContext _context;
        private readonly Action<string> _receive;
        private readonly Action _frame;
        private readonly Action<string> _print;

        public MachineContext(string name, string citizenFxFolder, JsonObject config, Action<string> print, Action<string> send)
        {
            _print = print;
            _context = new LoadContext(name, citizenFxFolder);
            var core = _context.LoadFromAssemblyPath(Path.Combine(citizenFxFolder, "CitizenFX.Core.dll"));
            _context.LoadServed("Newtonsoft.Json");
            var bridge = core.GetType("CitizenFX.Core.HostBridge", true)!;
            var start = bridge.GetMethod("Start")!.CreateDelegate<Action<string, Action<string>, Action<string>>>();
            _receive = bridge.GetMethod("Receive")!.CreateDelegate<Action<string>>();
            _frame = bridge.GetMethod("Frame")!.CreateDelegate<Action>();
            using (_context.EnterContextualReflection())
            {
                start(config.ToJsonString(), print, send);
            }
        }

        public string Name => _context.Name ?? "";

        /// <summary>Loads a resource's side: its script assemblies and the other .dll files beside them, then its scripts start.</summary>
        public void LoadResource(ResourceManifest manifest, IReadOnlyList<string> scripts, IEnumerable<string> otherSideScripts, IEnumerable<string> filePatterns, string prefix)
        {
            var scriptNames = new JsonArray();
            var dependencyNames = new JsonArray();
            var excluded = new HashSet<string>(otherSideScripts.Select(s => Path.GetFullPath(Path.Combine(manifest.Folder, s))));
            var folders = new List<string>();
            foreach (var script in scripts)
            {
                // Only C# scripts ending in .net.dll run in this stub; Lua and JavaScript scripts,
                // which FXServer runs in its own runtimes, are reported and skipped.
                if (!script.EndsWith(".net.dll", StringComparison.OrdinalIgnoreCase))
                {
                    _print($"{prefix} {manifest.Name}: {script} is not a .NET script; skipped");
                    continue;
                }

                var path = Path.GetFullPath(Path.Combine(manifest.Folder, script));
                if (!File.Exists(path))
                {
                    _print($"{prefix} {manifest.Name}: {script} not found");
                    continue;
                }

                var assembly = Load(manifest.Name, path, prefix);
                if (assembly != null)
                {
                    scriptNames.Add(assembly.FullName);
                }

                folders.Add(Path.GetDirectoryName(path)!);
            }

            _context.AddFolders(folders);
            foreach (var dll in folders.Distinct().SelectMany(f => Directory.GetFiles(f, "*.dll")).Distinct())
            {
                var fileName = Path.GetFileName(dll);
                if (excluded.Contains(dll) || fileName.EndsWith(".net.dll", StringComparison.OrdinalIgnoreCase) && !scripts.Any(s => Path.GetFullPath(Path.Combine(manifest.Folder, s)) == dll))
                {
                    continue;
                }

                var assemblyName = Path.GetFileNameWithoutExtension(dll);
                if (assemblyName == "CitizenFX.Core")
                {
                    _print($"{prefix} {manifest.Name}: ships CitizenFX.Core.dll; ignored (the host's copy is used)");
                    continue;
                }

                if (FrameworkAssemblies.Contains(assemblyName) || scriptNames.Any(n => new AssemblyName(n!.GetValue<string>()).Name == assemblyName))
                {
                    continue;
                }

                var assembly = Load(manifest.Name, dll, prefix);
                if (assembly != null)
                {
                    dependencyNames.Add(assembly.FullName);
                }
            }

            Receive(new JsonObject
            {
                ["op"] = "load",
                ["resource"] = manifest.Name,
                ["folder"] = manifest.Folder,
                ["scripts"] = scriptNames,
                ["dependencies"] = dependencyNames,
                ["files"] = new JsonArray(filePatterns.Select(f => (JsonNode)f!).ToArray())
            });
        }

        /// <summary>Loads an assembly into this machine, reusing one already loaded here under the same name.</summary>
        private Assembly? Load(string resource, string path, string prefix)
        {
            try
            {
                var name = AssemblyName.GetAssemblyName(path);
                var loaded = _context.Assemblies.FirstOrDefault(a => a.GetName().Name == name.Name);
                if (loaded != null)
                {
                    if (!string.Equals(loaded.Location, path, StringComparison.Ordinal) && path.EndsWith(".net.dll", StringComparison.OrdinalIgnoreCase))
                    {
                        _print($"{prefix} {resource}: {Path.GetFileName(path)} has the same assembly name as {loaded.Location}, which is used instead");
                    }

                    return loaded;
                }

                return _context.LoadFromAssemblyPath(path);
            }
            catch (Exception e)
            {
                _print($"{prefix} {resource}: cannot load {Path.GetFileName(path)}: {e.Message}");
                return null;
            }
        }

        public void Receive(JsonObject message)
        {
            using (_context.EnterContextualReflection())
            {
                _receive(message.ToJsonString());
            }
        }

        public void Frame()
        {
            using (_context.EnterContextualReflection())
            {
                _frame();
            }
        }

        public void Unload() => _context.Unload();

        private static HashSet<string> FindFrameworkAssemblies()
        {
            var runtimeFolder = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
            return new HashSet<string>(Directory.GetFiles(runtimeFolder, "*.dll").Select(Path.GetFileNameWithoutExtension)!, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolves a machine's assemblies: CitizenFX.Core and the served libraries from the host's copy, framework ones
        /// from the runtime, anything else from the folders of the resources loaded on this machine.
        /// </summary>
        private sealed class LoadContext : AssemblyLoadContext
        {
            private readonly string _citizenFxFolder;
            private readonly List<string> _folders = new();

            public LoadContext(string name, string citizenFxFolder) : base(name, isCollectible: true)
            {
                _citizenFxFolder = citizenFxFolder;
            }

            public void AddFolders(IEnumerable<string> folders)
            {
                foreach (var folder in folders)
                {
                    if (!_folders.Contains(folder))
                    {
                        _folders.Add(folder);
                    }
                }
            }

            public void LoadServed(string name)
            {
                var path = Path.Combine(_citizenFxFolder, name + ".dll");
                if (File.Exists(path))
                {
                    LoadFromAssemblyPath(path);
                }
            }

            protected override Assembly? Load(AssemblyName assemblyName)
            {
                var name = assemblyName.Name ?? "";
                var loaded = Assemblies.FirstOrDefault(a => a.GetName().Name == name);
                if (loaded != null)
                {
                    return loaded;
                }

                if (name == "CitizenFX.Core")
                {
                    return LoadFromAssemblyPath(Path.Combine(_citizenFxFolder, "CitizenFX.Core.dll"));
                }

                if (FrameworkAssemblies.Contains(name))
                {
                    return null;
                }

                foreach (var folder in _folders)
                {
                    var path = Path.Combine(folder, name + ".dll");
                    if (File.Exists(path))
                    {
                        return LoadFromAssemblyPath(path);
                    }
                }

                var served = Path.Combine(_citizenFxFolder, name + ".dll");
                return File.Exists(served) ? LoadFromAssemblyPath(served) : null;
            }
        }
    }
}
