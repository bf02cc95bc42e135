using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// The tests share KeyStorage's cache, the server setting and the forms' thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinFormsApp1.Tests
{
    /// <summary>
    /// Each test gets an empty key store in a temporary application data folder and a local
    /// server that answers each path with what the test puts in Answers; a path without an answer
    /// is left pending.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        static TestBase()
        {
            // On Mono the application data folder follows XDG_CONFIG_HOME; set before anything reads it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "wotopt-tests-" + Guid.NewGuid().ToString("N")));
            // Opens the display before any test server starts; under Mono the first connection
            // failed now and then once the listener's threads were running.
            Application.DoEvents();
        }

        protected readonly ConcurrentDictionary<string, (int Status, string Body)> Answers = new ConcurrentDictionary<string, (int, string)>();
        protected readonly ConcurrentQueue<(string Path, string Key, string InstallId, string Body)> Requests = new ConcurrentQueue<(string, string, string, string)>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Form> _forms = new List<Form>();
        // Mono may finish a request inside Show, so an answer that early would let Load's
        // continuation run before the window is up; the server holds answers until Show returns.
        private readonly SemaphoreSlim _showing = new SemaphoreSlim(1);

        protected TestBase()
        {
            KeyStorage.Clear();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Environment.SetEnvironmentVariable("WOTOPT_API_BASE_URL", $"http://127.0.0.1:{port}");
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                Requests.Enqueue((path, request.Headers["X-License-Key"], request.Headers["X-Install-Id"], new StreamReader(request.InputStream).ReadToEnd()));
                await _showing.WaitAsync();
                _showing.Release();
                if (Answers.TryGetValue(path, out var answer))
                {
                    byte[] body = Encoding.UTF8.GetBytes(answer.Body);
                    context.Response.StatusCode = answer.Status;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
        }

        protected Form1 StartWithInfo(string info)
        {
            Answers["/api/app/info"] = (200, info);
            return Show(new Form1());
        }

        // The forms' awaits resume through Windows Forms' context, as in the program, so DoEvents
        // runs them. Mono drops what escapes a posted callback; this context keeps it for Dispose.
        private sealed class RecordingContext : SynchronizationContext
        {
            private readonly WindowsFormsSynchronizationContext _forms = new WindowsFormsSynchronizationContext();
            public Exception Escaped;

            public override void Post(SendOrPostCallback d, object state)
                => _forms.Post(_ => { try { d(state); } catch (Exception e) { Escaped = e; } }, null);
        }

        private RecordingContext _context;

        protected T Show<T>(T form) where T : Form
        {
            SynchronizationContext.SetSynchronizationContext(_context ??= new RecordingContext());
            _forms.Add(form);
            _showing.Wait();
            try { form.Show(); } finally { _showing.Release(); }
            return form;
        }

        protected static Form2 MainForm() => Application.OpenForms.OfType<Form2>().SingleOrDefault();

        protected static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        protected static bool Shows(Form form, string text) => All(form).Any(c => c.Visible && c.Text == text);

        // By AccessibleName, else by text.
        protected static T Find<T>(Form form, string name) where T : Control
            => All(form).OfType<T>().Single(c => (c.AccessibleName ?? c.Text) == name);

        protected static void PumpUntil(Func<bool> condition, double seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Concat(_forms).Distinct().ToList())
            {
                form.Close();
            }
            Application.DoEvents();
            _listener.Close();
            KeyStorage.Clear();
            Assert.Null(_context?.Escaped);
        }
    }
}
