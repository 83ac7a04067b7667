/*
 * Lets the user pick a serial port and run an electronic dice roll on a TORRADOR8x8 device
 * attached to it. On load the port list is filled. A click opens the chosen port, sends a blank
 * LED matrix as a handshake, locks the controls and starts a background worker that rolls the dice
 * through the shared device field. When the worker finishes, any error is reported, the device is
 * closed and the controls are unlocked, so every roll opens and closes its own connection.
 */
using DalraNo;
using AlraVia;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace TORRADOR8x8Cube
{
    public class MainWindow : Form
    {
        private IContainer components;
        private ComboBox cbCOM;
        private Label lblCOM;
        private Button btnStartDizeRoll;
        /// <summary>
        /// Set by CreateComConnection and cleared by CloseDeviceConnection; null whenever no port
        /// is held open.
        /// </summary>
        private ComPortDevice device;

        public MainWindow()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbCOM = new ComboBox();
            this.lblCOM = new Label();
            this.btnStartDizeRoll = new Button();
            this.SuspendLayout();
            // 
            // cbCOM
            // 
            this.cbCOM.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbCOM.FormattingEnabled = true;
            this.cbCOM.Location = new Point(171, 6);
            this.cbCOM.Name = "cbCOM";
            this.cbCOM.Size = new Size(159, 21);
            this.cbCOM.TabIndex = 4;
            // 
            // lblCOM
            // 
            this.lblCOM.AutoSize = true;
            this.lblCOM.ForeColor = Color.Black;
            this.lblCOM.Location = new Point(12, 9);
            this.lblCOM.Name = "lblCOM";
            this.lblCOM.Size = new Size(31, 13);
            this.lblCOM.TabIndex = 3;
            this.lblCOM.Text = "COM";
            // 
            // btnStartDizeRoll
            // 
            this.btnStartDizeRoll.ForeColor = Color.Black;
            this.btnStartDizeRoll.Location = new Point(12, 33);
            this.btnStartDizeRoll.Name = "btnStartDizeRoll";
            this.btnStartDizeRoll.Size = new Size(318, 25);
            this.btnStartDizeRoll.TabIndex = 5;
            this.btnStartDizeRoll.Text = "würfeln";
            this.btnStartDizeRoll.UseVisualStyleBackColor = true;
            this.btnStartDizeRoll.Click += new EventHandler(this.BtnStartDizeRoll_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(342, 62);
            this.Controls.Add(this.btnStartDizeRoll);
            this.Controls.Add(this.cbCOM);
            this.Controls.Add(this.lblCOM);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainWindow";
            this.Text = "Elektronischer Würfel für das TORRADOR8x8";
            this.Load += new EventHandler(this.MainWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            // Ports are listed only once at load, so a port attached later does not appear until
            // the window is reopened.
            this.cbCOM.Items.AddRange(SerialPort.GetPortNames());
            // With no ports the selection stays at -1, which CreateComConnection rejects with an
            // IOException.
            if (this.cbCOM.Items.Count > 0)
            {
                this.cbCOM.SelectedIndex = 0;
            }
        }

        private void BtnStartDizeRoll_Click(object sender, EventArgs e)
        {
            try
            {
                this.CreateComConnection();
            }
            catch (IOException exception)
            {
                MessageBox.Show($"FEHLER: {exception.Message}", "Fehler beim Verbinden mit TORRADOR8x8", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The connection attempt may already have opened the port and set the device
                // before the handshake failed, so close it here to let a retry reopen the same
                // port.
                this.CloseDeviceConnection();
                return;
            }

            var worker = new BackgroundWorker();
            worker.DoWork += this.RollDiceWorker_DoWork;
            worker.RunWorkerCompleted += this.RollDiceWorker_RunWorkerCompleted;

            // Locking both controls while the worker runs keeps a second click from replacing the
            // device field the worker is still using.
            this.btnStartDizeRoll.Enabled = false;
            this.cbCOM.Enabled = false;

            worker.RunWorkerAsync();
        }

        private void CreateComConnection()
        {
            // Every failure in this method leaves as an IOException, because that is the only
            // exception the click handler catches.
            if (this.cbCOM.SelectedIndex == -1)
            {
                throw new IOException("Es wurde kein COM ausgewählt.");
            }
            var portName = this.cbCOM.Items[this.cbCOM.SelectedIndex].ToString();
            var serialPort = new SerialPort(portName, TORRADOR8x8.BaudRate, TORRADOR8x8.Parity, TORRADOR8x8.Databits, TORRADOR8x8.StopBits);
            try
            {
                serialPort.ReadTimeout = TORRADOR8x8.ReadTimeout;
                serialPort.WriteTimeout = TORRADOR8x8.WriteTimeout;
                serialPort.Open();
            }
            catch (UnauthorizedAccessException)
            {
                // The port exists but could not be opened for access; the message reports this as
                // an existing connection.
                throw new IOException($"Mit {portName} wurde bereits eine Verbindung hergestellt.");
            }
            catch (IOException)
            {
                throw new IOException($"Mit {portName} ist keine Verbindung möglich.");
            }

            this.device = new ComPortDevice(serialPort);
            try
            {
                var matrix = new TORRADOR8x8LedMatrix();
                // This blank matrix acts as a handshake: a TimeoutException means no TORRADOR8x8
                // answered within the write or read timeout, the other two that the answer was not
                // a TORRADOR8x8's.
                this.device.SendCommandToDevice((byte)TORRADOR8x8.Commands.SetAllLedsCommand, matrix.GetBytes());
            }
            catch (Exception exception) when (exception is TimeoutException || exception is InvalidOperationException || exception is ArgumentOutOfRangeException)
            {
                throw new IOException($"Mit {portName} ist keine Verbindung zu einem TORRADOR8x8 möglich.");
            }
        }

        private void RollDiceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; Roll blocks until the roll is done, and anything it throws
            // arrives as e.Error in the completion handler instead of crashing the window.
            var dize = new TORRADOR8x8Dize(this.device);
            dize.Roll();
        }

        private void RollDiceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler runs back on the UI thread, so it may show dialogs and
            // re-enable the controls directly.
            if (e.Error != null)
            {
                MessageBox.Show("Während der Ansteuerung des TORRADOR8x8 ist ein Fehler aufgetreten.", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.CloseDeviceConnection();
            this.btnStartDizeRoll.Enabled = true;
            this.cbCOM.Enabled = true;
        }

        private void CloseDeviceConnection()
        {
            // Calling this with no open device does nothing, so both the failed-connection path
            // and the completion handler can call it.
            if (this.device != null)
            {
                this.device.Close();
                this.device = null;
            }
        }
    }
}
