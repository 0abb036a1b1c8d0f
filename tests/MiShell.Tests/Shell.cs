/*
 * Ui runs every test body in turn on one background STA thread, so all windows share a thread as
 * in the program. Shell builds the main window in a new temporary folder, which it makes the
 * current directory, and writes and loads scripts there. It reads private fields of the window by
 * reflection. A 50 ms WinForms timer answers modal dialogs from a queue. Run starts the script,
 * and Wait pumps messages until the run ends or pauses. Parallel tests are turned off because each
 * Shell changes the process's current directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DaldeTia.MiShell_2020;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiShell.Tests
{
    /// <summary>
    /// One thread for every window of the tests, as one program has.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// The one thread drains this queue in order, so a test body starts only after the previous
        /// one has ended.
        /// </summary>
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static Ui()
        {
            // IsBackground keeps the thread from holding the test process open after the tests
            // end.
            var thread = new Thread(() => { foreach (var action in Queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            // WinForms windows and modal dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body_)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            // The exception is caught on the UI thread and rethrown on the test thread with its
            // original stack, so xUnit reports the real failure.
            Queue.Add(() =>
            {
                try { body_(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            // After the 120 s timeout the body may still be running on the UI thread, and later
            // bodies wait behind it.
            if (!done.Wait(120000)) throw new TimeoutException("UI thread");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// The main window as Program starts it, in a folder of its own (the working folder), with
    /// helpers to run a script and to answer its dialogs.
    /// </summary>
    sealed class Shell : IDisposable
    {
        public readonly string Folder;
        public readonly DaldeTia.MiShell_2020.MiShell Window;
        private readonly Queue<Tuple<DialogResult, string>> answers = new Queue<Tuple<DialogResult, string>>();
        /// <summary>
        /// This WinForms timer ticks on the UI thread, and only while messages are pumped: in Pump,
        /// in Wait, or inside a dialog's own modal loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer answerTimer = new System.Windows.Forms.Timer { Interval = 50 };

        public Shell(string script_ = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "mishell-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Relative script names and the default journal file then resolve inside Folder.
            Environment.CurrentDirectory = Folder;
            Window = new DaldeTia.MiShell_2020.MiShell();
            Window.Show();
            // Pump lets the shown window handle its pending messages before the test uses it.
            Pump();
            answerTimer.Tick += (s, e) => AnswerDialog();
            answerTimer.Start();
            if (script_ != null) Load("script.MiShell", script_);
        }

        public string PathOf(string name_) => Path.Combine(Folder, name_);

        public string Write(string name_, string text_)
        {
            // Scripts are written with "\n" in the tests and stored with CRLF on disk.
            File.WriteAllText(PathOf(name_), text_.Replace("\n", "\r\n"));
            return PathOf(name_);
        }

        public void Load(string name_, string text_) => Window.LoadScript(Write(name_, text_));

        public T Get<T>(string field_) =>
            (T)typeof(DaldeTia.MiShell_2020.MiShell).GetField(field_, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Window);

        public RichTextBox Editor => Get<RichTextBox>("rtbScript");
        public string Journal => Get<TextBox>("tbJournal").Text;
        public MiShell_Variable Variables => Get<MiShell_Variable>("variables");

        /// <summary>
        /// The next dialog is answered with this result (and this text typed, for $input).
        /// </summary>
        public void Answer(DialogResult result_, string input_ = null) => answers.Enqueue(Tuple.Create(result_, input_));

        public int Unanswered => answers.Count;

        private void AnswerDialog()
        {
            // Each tick answers at most one visible modal form, then returns.
            foreach (Form form in Application.OpenForms)
            {
                if (!form.Modal || !form.Visible) continue;
                // A dialog with no answer queued is cancelled, and its type is recorded so that
                // Wait fails the test afterwards.
                if (answers.Count == 0) Unexpected = form.GetType().Name;
                var answer = answers.Count == 0 ? Tuple.Create(DialogResult.Cancel, (string)null) : answers.Dequeue();
                var saisie = form.GetType().GetField("tb_saisie", BindingFlags.Instance | BindingFlags.NonPublic);
                // Text is typed only when the answer carries some, into the form's private
                // tb_saisie box.
                if (answer.Item2 != null) ((TextBox)saisie.GetValue(form)).Text = answer.Item2;
                // Setting DialogResult on a modal form closes it and returns that result from
                // ShowDialog.
                form.DialogResult = answer.Item1;
                return;
            }
        }

        /// <summary>
        /// A dialog that came with no answer queued: it was cancelled.
        /// </summary>
        public string Unexpected;

        public string Value(string name_)
        {
            int entier = 0;
            string texte = "";
            Variables.Get_Value(name_, ref entier, ref texte);
            // Get_Value fills an integer and a text. The text wins when it is not empty, so
            // MISH_Input at 0 gives "0".
            return texte.Length != 0 ? texte : entier.ToString();
        }

        public static void Pump(int ms_ = 50)
        {
            var end = DateTime.Now.AddMilliseconds(ms_);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Waits, pumping messages, until the run ends or pauses.
        /// </summary>
        public void Wait(int timeout_ = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout_);
            // The loop also stops on a pause, so breakpoint tests can look at the journal before
            // continuing.
            while (Window.Running && !Window.Paused && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
            if (Window.Running && !Window.Paused) throw new TimeoutException("script still running");
            // Even a run that ended normally fails here if any dialog came without a queued
            // answer.
            if (Unexpected != null) throw new InvalidOperationException("unexpected dialog " + Unexpected);
        }

        public void Run()
        {
            Window.RunScript();
            Wait();
        }

        public void Dispose()
        {
            // The timer goes first, so no answer fires while the window is torn down.
            answerTimer.Dispose();
            Window.StopRun();
            if (!Window.IsDisposed) Window.Close();
            Window.Dispose();
            // ExitCode is reset in case the window set it, so a script's exit code does not become
            // the test process's.
            Environment.ExitCode = 0;
            // The current directory is moved out of Folder before deleting it. Delete errors are
            // ignored, such as for the read-only file left by FileTests.
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
