using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FivemHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Fivem.Tests
{
    /// <summary>
    /// One run of the program as the README starts it: the API stand-in, then the host with the root server.cfg.
    /// Expect() looks for a line printed since the last Send.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const string Alice = "Alice steam:110000100000001 discord:100000000000000001 license:alice";
        public const string Bob = "Bob steam:110000100000002 discord:100000000000000002 license:bob";

        public static readonly string Root = FindRoot();

        private readonly Process _api;
        private readonly List<string> _apiLines = new List<string>();
        private int _mark;
        private int _apiMark;

        public Host Host { get; }

        public Session()
        {
            _api = Process.Start(new ProcessStartInfo("node", "stubs/api/server.js")
            {
                WorkingDirectory = Root,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // stdout and stderr both feed _apiLines, so ExpectApi matches lines from either
            // stream.
            _api.OutputDataReceived += (_, e) => OnApiLine(e.Data);
            _api.ErrorDataReceived += (_, e) => OnApiLine(e.Data);
            _api.BeginOutputReadLine();
            _api.BeginErrorReadLine();
            // If the API never reports listening or the host fails to start, Dispose still kills
            // the node process. Host is null at that point, which Dispose allows for.
            try
            {
                ExpectApi("api listening");
                Host = new Host(Path.Combine(Root, "server.cfg"));
                Host.Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Alice is player 1 and Bob player 2, each playing as the named character when one is given.</summary>
        public static Session TwoPlayers(string alice = null, string bob = null)
        {
            var s = new Session();
            try
            {
                s.Connect(Alice);
                s.Connect(Bob);
                // Characters are only chosen when alice is given, and bob is then used as well.
                if (alice != null)
                {
                    s.PlayAs(1, alice);
                    s.PlayAs(2, bob);
                }

                return s;
            }
            catch
            {
                s.Dispose();
                throw;
            }
        }

        public void Send(string line)
        {
            // Expect and Absent only look at host output after the position Host.Send returns
            // here.
            _mark = Host.Send(line);
        }

        /// <summary>Waits for a line containing every part, printed since the last Send.</summary>
        public string Expect(params string[] parts)
        {
            return Expect(15, parts);
        }

        public string Expect(double seconds, params string[] parts)
        {
            // The mark does not move on a match, so later Expects after the same Send can match
            // the same or earlier lines. Their order is not checked.
            return Host.WaitFor(l => parts.All(l.Contains), TimeSpan.FromSeconds(seconds), _mark);
        }

        /// <summary>Asserts that no line containing every part is printed since the last Send within the time.</summary>
        public void Absent(double seconds, params string[] parts)
        {
            // Absent always waits the full time and only then scans the output.
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            var line = Host.Output.Skip(_mark).FirstOrDefault(l => parts.All(l.Contains));
            Assert.True(line == null, $"unexpected line: {line}");
        }

        public string ExpectApi(string part, double seconds = 15)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_apiLines)
            {
                while (true)
                {
                    // _apiMark moves past every line looked at, including the matched one. Each
                    // API line satisfies at most one ExpectApi, so these calls must follow the
                    // order in which the lines are printed.
                    for (; _apiMark < _apiLines.Count; _apiMark++)
                    {
                        if (_apiLines[_apiMark].Contains(part))
                        {
                            return _apiLines[_apiMark++];
                        }
                    }

                    // Wait releases the lock until OnApiLine pulses. The remaining time is clamped
                    // at zero because a negative timeout other than -1 ms throws.
                    if (!Monitor.Wait(_apiLines, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
                    {
                        throw new TimeoutException($"API stand-in printed no \"{part}\":\n{string.Join("\n", _apiLines.TakeLast(30))}");
                    }
                }
            }
        }

        /// <summary>Connects a player and waits until the framework UI has opened for them; returns the server id.</summary>
        public int Connect(string player)
        {
            Send("connect " + player);
            // For a line like "[host] connected 3 ...", Split gives the id "3" as the third word.
            var id = int.Parse(Expect("[host] connected ").Split(' ')[2]);
            Expect(20, $"[{id}] nui core ", "CORE_");
            return id;
        }

        /// <summary>The JSON of the first NUI message of a resource of that type printed since the last Send.</summary>
        public JObject Nui(int id, string resource, string type)
        {
            var line = Expect($"[{id}] nui {resource} ", type);
            return JObject.Parse(line.Substring(line.IndexOf('{')));
        }

        /// <summary>The JSON of a character of the framework UI's last list, as the page posts it.</summary>
        public string Character(int id, string firstName)
        {
            // This searches all output, not only the lines since the last Send, so it finds the
            // latest character list even after a switch.
            var line = Host.Output.Last(l => l.StartsWith($"[{id}] nui core ") && l.Contains("CORE_SEND_CHARACTERS_AND_DATA"));
            return JObject.Parse(line.Substring(line.IndexOf('{')))["characters"]
                .First(c => (string)c["FirstName"] == firstName).ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Plays as the named character of the user's list (at 0,0,0: no teleport) and waits for the framework's message.</summary>
        public void PlayAs(int id, string firstName, string x = "0.0", string y = "0.0", string z = "0.0")
        {
            Post(id, "core", "spawnAsAt", new { json = Character(id, firstName), xPos = x, yPos = y, zPos = z });
            Expect($"[{id}] ", "You are now playing as " + firstName);
        }

        /// <summary>Reopens the framework with /changecharacter and plays as another character of the user's list.</summary>
        public void SwitchTo(int id, string firstName, string x = "0.0", string y = "0.0", string z = "0.0")
        {
            Send($"{id} command changecharacter");
            Nui(id, "core", "CORE_SEND_CHARACTERS_AND_DATA");
            PlayAs(id, firstName, x, y, z);
        }

        /// <summary>Runs the steps with the threads that set no culture of their own (the host's among them) in the named culture.</summary>
        public static void InCulture(string name, Action steps)
        {
            // This only affects threads that have not set their own culture. It is reset to null
            // in finally so later tests run in the system culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(name);
            try
            {
                steps();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        /// <summary>Posts to a NUI callback of a resource what its page would.</summary>
        public void Post(int id, string resource, string callback, object body)
        {
            Send($"{id} nui {resource} {callback} {JObject.FromObject(body).ToString(Newtonsoft.Json.Formatting.None)}");
        }

        public void Dispose()
        {
            Host?.Dispose();
            if (!_api.HasExited)
            {
                _api.Kill();
                _api.WaitForExit(5000);
            }
        }

        private void OnApiLine(string line)
        {
            // A null line marks the end of the process's stream.
            if (line == null)
            {
                return;
            }

            lock (_apiLines)
            {
                _apiLines.Add(line);
                Monitor.PulseAll(_apiLines);
            }
        }

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "server.cfg")))
            {
                // Trailing '/' is trimmed because GetDirectoryName of a path ending in a separator
                // returns the same directory.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }

            return dir;
        }
    }
}
