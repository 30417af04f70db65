using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorriTec.Tests
{
    /// <summary>
    /// The backend started in-process on a free loopback port, and the app on the stand-in phone, as
    /// stubs/Phone runs it. Each phone is loaded into its own load context, so every test starts with a
    /// new phone's memory (Xamarin.Forms, the app's statics, the popup stack), as a new process would.
    /// </summary>
    public sealed class Shop : IDisposable
    {
        static readonly TextWriter Original = Console.Out;
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly StringWriter printed = new StringWriter();
        readonly WebApplication server;
        object phone;
        MethodInfo run;

        public string Url { get; }
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "torritec-test-" + Guid.NewGuid().ToString("N"));
        public string Last { get; private set; } = "";

        /// <summary>The seed edited so that the server offers a version newer than the app's.</summary>
        public static string NewerVersion(string seed) =>
            seed.Replace("\"LastVersion\": 11,", "\"LastVersion\": 12,").Replace("\"1.10\"", "\"1.11\"").Replace("TorriTec-11.apk", "TorriTec-12.apk");

        /// <summary>The server with the seed, or with an edited copy of it.</summary>
        public Shop(Func<string, string> editSeed = null)
        {
            if (editSeed != null)
                File.WriteAllText(Dir + ".seed.json", editSeed(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
            server = TorriTecServer.Create(0, editSeed == null ? null : Dir + ".seed.json");
            server.StartAsync().GetAwaiter().GetResult();
            Url = server.Urls.First() + "/";
            Console.SetOut(TextWriter.Synchronized(printed));
        }

        /// <summary>What the phone and the server printed so far ([toast], [browser], [sms] ...).</summary>
        public string Printed => printed.ToString();

        /// <summary>Starts the app, as the launcher or as the target of a link, and gives its screen.</summary>
        public string Launch(string link = null)
        {
            var context = new PhoneContext();
            var type = context.LoadFromAssemblyName(new AssemblyName("Phone")).GetType("PhoneSession", true);
            phone = Activator.CreateInstance(type, Url, Dir);
            run = type.GetMethod("Run");
            type.GetMethod("Launch").Invoke(phone, new object[] { link });
            return Last = (string)type.GetMethod("Screen").Invoke(phone, null);
        }

        /// <summary>One phone command as typed; gives the screen after it.</summary>
        public string Run(string command) => Last = (string)run.Invoke(phone, new object[] { command });

        /// <summary>Taps the first line of the last screen that matches; gives the screen after it.</summary>
        public string Tap(string pattern) => Run("tap " + Line(pattern));

        public string Type(string pattern, string text) => Run("type " + Line(pattern) + " " + text);

        /// <summary>The number of the first line of the last screen that matches the pattern.</summary>
        public int Line(string pattern)
        {
            foreach (var line in Last.Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*(\d+) (.*)$");
                if (m.Success && Regex.IsMatch(m.Groups[2].Value, pattern))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException("no line matches " + pattern + " on the screen:\n" + Last);
        }

        /// <summary>Calls the server as the app does, with the given token, else the one the app stored.</summary>
        public JsonElement Call(string func, string json, string token = null)
        {
            token ??= JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, "properties.json"))).RootElement.GetProperty("Token").GetString();
            var request = new HttpRequestMessage(HttpMethod.Post, Url + "Users/Market.aspx") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("X-MFUNC", func);
            request.Headers.Add("X-Token", token);
            // Not on the phone's main thread, whose queue nobody pumps meanwhile.
            return Task.Run(async () =>
            {
                using var http = new HttpClient();
                var response = await http.SendAsync(request);
                return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();
            }).GetAwaiter().GetResult();
        }

        /// <summary>Visits a page of the server, as the browser does (a pay link); gives its text.</summary>
        public string Visit(string url) => Task.Run(async () =>
        {
            using var http = new HttpClient();
            return await http.GetStringAsync(url);
        }).GetAwaiter().GetResult();

        /// <summary>Waits, as a user does, until the screen shows what the app is still loading (at most about
        /// five seconds); gives the screen.</summary>
        public string Until(Func<string, bool> shown)
        {
            Wait(() => shown(Last));
            Assert.True(shown(Last), "not shown:\n" + Last);
            return Last;
        }

        public string Until(string pattern) => Until(s => Regex.IsMatch(s, pattern));

        /// <summary>Lets the phone run, as a user waits, until done holds (at most about five seconds).</summary>
        public void Wait(Func<bool> done)
        {
            for (int i = 0; i < 16 && !done(); i++)
                Run("wait 0.3");
        }

        /// <summary>Signs in on the login page with the seed's user and password.</summary>
        public string SignIn(string user = "sara", string password = "sara12345")
        {
            Launch();
            Type("#EntryUsername", user);
            Type("#EntryPassword", password);
            return Tap("#ButtonLogin");
        }

        public void Dispose()
        {
            if (phone != null)
                Run("quit");
            Console.SetOut(Original);
            // The phone made this thread its main thread; the server's shutdown must not wait on it.
            SynchronizationContext.SetSynchronizationContext(context);
            Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
            File.Delete(Dir + ".seed.json");
        }

        sealed class PhoneContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name.StartsWith("xunit") || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }
    }

    /// <summary>The phone program in its own process, as a user starts it, for what ends the app's process.</summary>
    public sealed class ChildPhone : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        string last = "";

        public ChildPhone(string server, string dir)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Phone.dll") + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8, StandardInputEncoding = new UTF8Encoding(false)
            };
            info.Environment["TORRITEC_SERVER"] = server;
            info.Environment["TORRITEC_PHONE_DIR"] = dir;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            last = Read(0, "");
        }

        /// <summary>All the phone printed, from its first screen on.</summary>
        public string Output { get { lock (output) return output.ToString(); } }
        public bool Ended => process.WaitForExit(10000);

        // One command; what the phone printed for it, up to the blank line that ends its screen.
        public string Do(string command)
        {
            var from = Output.Length;
            try
            {
                process.StandardInput.Write(command + "\n");
                process.StandardInput.Flush();
            }
            catch (IOException) { }
            return last = Read(from, "> " + command + "\n");
        }

        // Waits (at most 40 s, or until the phone ends) for the echo of a command and the blank line after its screen.
        string Read(int from, string echo)
        {
            var until = DateTime.Now.AddSeconds(40);
            string text;
            int start;
            while (((start = (text = Output.Substring(from)).IndexOf(echo)) < 0 || text.IndexOf("\n\n", start) < 0)
                && !process.HasExited && DateTime.Now < until)
                Thread.Sleep(50);
            process.WaitForExit(process.HasExited ? 2000 : 0);
            text = Output.Substring(from);
            start = text.IndexOf(echo);
            return start < 0 ? text : text.Substring(start);
        }

        /// <summary>Closes the update offer as often as it shows.</summary>
        public void Dismiss()
        {
            while (last.Contains("بروز رسانی نرم افزار"))
                Do("tap " + Line("#ButtonCancel"));
        }

        public int Line(string pattern)
        {
            foreach (var line in last.Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*(\d+) (.*)$");
                if (m.Success && Regex.IsMatch(m.Groups[2].Value, pattern))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException("no line matches " + pattern + ":\n" + Output);
        }

        /// <summary>Types the commands one by one, then quit; gives all the phone printed.</summary>
        public string Run(params string[] commands)
        {
            foreach (var command in commands.Append("quit"))
                Do(command);
            return Output.Replace("\r\n", "\n");
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }
}
