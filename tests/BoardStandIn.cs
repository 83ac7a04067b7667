using AlraVia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace TORRADOR8x8Cube.Tests
{
    /// <summary>
    /// Starts the board's stand-in from stubs/ on a pseudo terminal and opens it as
    /// MainWindow.CreateComConnection does. Needs stubs/ptymodem.so preloaded (see README). A pause
    /// in milliseconds makes the stand-in answer in two pieces that far apart.
    /// </summary>
    public sealed class BoardStandIn : IDisposable
    {
        private readonly string portName = Path.Combine(Path.GetTempPath(), "ttyTORRADOR8x8-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();

        public BoardStandIn(int pause = 0)
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "torrador8x8.py");
            this.process = new Process { StartInfo = new ProcessStartInfo("python3", $"\"{script}\" \"{this.portName}\" {pause}") { UseShellExecute = false, RedirectStandardOutput = true } };
            this.process.OutputDataReceived += (sender, e) =>
            {
                lock (this.lines)
                {
                    this.lines.Add(e.Data);
                }
                this.ready.Set();
            };
            this.process.Start();
            this.process.BeginOutputReadLine();
            this.ready.Wait(5000);

            var serialPort = new SerialPort(this.portName, TORRADOR8x8.BaudRate, TORRADOR8x8.Parity, TORRADOR8x8.Databits, TORRADOR8x8.StopBits);
            serialPort.ReadTimeout = TORRADOR8x8.ReadTimeout;
            serialPort.WriteTimeout = TORRADOR8x8.WriteTimeout;
            serialPort.Open();
            this.Device = new ComPortDevice(serialPort);
        }

        public ComPortDevice Device { get; }

        /// <summary>
        /// What the stand-in printed after its ready line, once it had time to print it all.
        /// </summary>
        public List<string> Output()
        {
            Thread.Sleep(200);
            lock (this.lines)
            {
                return this.lines.GetRange(1, this.lines.Count - 1);
            }
        }

        public void Dispose()
        {
            this.Device.Close();
            this.process.Kill();
            this.process.WaitForExit();
            File.Delete(this.portName);
        }
    }
}
