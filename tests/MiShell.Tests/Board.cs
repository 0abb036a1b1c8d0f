using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MiShell.Tests
{
    /// <summary>
    /// The fake board of stubs/fake_board.py, started in a folder, with the commands it received.
    /// </summary>
    sealed class Board : IDisposable
    {
        private readonly Process process;
        private readonly List<string> received = new List<string>();
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();

        public Board(string folder_, string port_ = "COM9", bool silent_ = false)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "fake_board.py"))) root = Path.GetDirectoryName(root);
            var info = new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "fake_board.py")}\" {port_}" + (silent_ ? " --silent" : ""))
            {
                WorkingDirectory = folder_,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            // Output events arrive on a thread-pool thread, so every access to received is locked.
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("READY")) ready.Set();
                if (e.Data.StartsWith("RX ")) lock (received) received.Add(e.Data.Substring(3));
            };
            process.BeginOutputReadLine();
            // A board that never prints READY within 10 s fails the test here instead of later
            // hanging on the port.
            if (!ready.Wait(10000)) throw new TimeoutException("fake board");
        }

        /// <summary>
        /// The commands received, once there are at least count_ of them (or after 5 s).
        /// </summary>
        public string[] Received(int count_)
        {
            var end = DateTime.Now.AddSeconds(5);
            // Polls every 10 ms; after 5 s it returns whatever arrived, possibly fewer than
            // count_, so the caller's assertion shows what was missing.
            while (DateTime.Now < end)
            {
                lock (received) if (received.Count >= count_) break;
                Thread.Sleep(10);
            }
            lock (received) return received.ToArray();
        }

        public void Dispose()
        {
            // Sends SIGTERM through the kill command and waits for kill itself, then gives the
            // board up to 5 s to exit.
            using (var kill = Process.Start("kill", "-TERM " + process.Id)) kill.WaitForExit();
            process.WaitForExit(5000);
            process.Dispose();
        }
    }
}
