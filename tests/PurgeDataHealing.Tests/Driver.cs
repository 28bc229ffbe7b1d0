using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

// The window tests share the program's settings, the store variable and the CAD stand-in's projects.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PurgeDataHealing.Tests
{
    /// <summary>
    /// Drives MainWindow through its own handlers without opening a modal box: the background
    /// work runs on the test thread, and the steps after it that would show a box are left out.
    /// </summary>
    public sealed class Driver : IDisposable
    {
        public readonly string Dir = TempDir();
        public readonly MainWindow Window;

        public Driver(string vault = null, string projectFile = "$/Designs/Designs.ipj")
        {
            if (vault != null)
                UseStore(Dir, "localhost", vault);
            foreach (string d in new[] { "config", "log", "out", "dl" })
                Directory.CreateDirectory(Path.Combine(Dir, d));
            File.WriteAllText(ConfigFile, "<UserConfiguration><UDPs><string>Author</string></UDPs><DownloadDirectory>"
                + Path.Combine(Dir, "dl") + "</DownloadDirectory><ScannedFolders /></UserConfiguration>");
            Settings s = Settings.Default;
            s.Server = "localhost";
            s.Vault = "vault";
            s.User = "administrator";
            s.Path = "$";
            s.InventorProjectFile = projectFile;
            s.ConfigurationFileDirectory = Path.Combine(Dir, "config");
            s.LogFileDirectory = Path.Combine(Dir, "log");
            s.OutputDirectory = Path.Combine(Dir, "out");
            s.ProcessAllVersions = false;
            Window = new MainWindow();
        }

        public string ConfigFile { get { return Path.Combine(Dir, "config", "RepairReferences_UserPreferences.config"); } }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdh-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes a vault file of the stand-in store under dir and points VAULT_STORE at it.
        /// </summary>
        public static void UseStore(string dir, string server, string vault, string vaultName = "vault")
        {
            Directory.CreateDirectory(Path.Combine(dir, "store", server));
            File.WriteAllText(Path.Combine(dir, "store", server, vaultName + ".txt"), vault);
            Environment.SetEnvironmentVariable("VAULT_STORE", Path.Combine(dir, "store"));
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static object Invoke(object owner, string method, params object[] args)
        {
            try
            {
                return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Runs action and closes each box it shows as soon as the box waits for an answer, as the
        /// user's Cancel (or OK where it is the only button).
        /// </summary>
        public static void AnswerBoxes(Action action)
        {
            EventHandler answer = (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    form.Close();
            };
            Application.Idle += answer;
            try
            {
                action();
            }
            finally
            {
                Application.Idle -= answer;
            }
        }

        public T Get<T>(string field) { return Field<T>(Window, field); }

        public object Call(string method, params object[] args) { return Invoke(Window, method, args); }

        public void Set(string field, object value)
        {
            typeof(MainWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Window, value);
        }

        public BackgroundWorker Worker { get { return Get<BackgroundWorker>("backgroundWorker1"); } }

        /// <summary>
        /// The user's click on Start (or Resume). The worker it starts has no work: Work runs it.
        /// </summary>
        public void Start()
        {
            SetWorker(new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true });
            Call("btnStart_Click", null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the window's background work on this thread; onProgress sees each reported step.
        /// </summary>
        public DoWorkEventArgs Work(bool newScan, Action<ProgressChangedEventArgs> onProgress = null)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.ProgressChanged += (s, e) =>
            {
                Call("backgroundWorker1_ProgressChanged", s, e);
                if (onProgress != null)
                    onProgress(e);
            };
            SetWorker(worker);
            DoWorkEventArgs args = new DoWorkEventArgs(newScan);
            Call("backgroundWorker1_DoWork", worker, args);
            return args;
        }

        private void SetWorker(BackgroundWorker worker)
        {
            Set("backgroundWorker1", worker);
        }

        public XElement[] Rows()
        {
            return XDocument.Load(Directory.GetFiles(Path.Combine(Dir, "out")).Single()).Root.Elements("Ref").ToArray();
        }

        public string Log()
        {
            return File.ReadAllText(Directory.GetFiles(Path.Combine(Dir, "log")).Single());
        }

        public void Dispose()
        {
            Window.Dispose();
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
