/*
 * Shows a top-most dialog while a worker thread polls the smart-card status from an Icredentials
 * object every 250 ms, until a card is reported or the timeout runs out. The worker never touches
 * controls directly. ShowProgress and SetResult move their work onto the UI thread, and setting
 * DialogResult there ends the dialog. The Cancel button and the polling loop meet through
 * DialogResult, which the worker checks on each tick so it can stop early.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using PBMCredentialManager;
namespace Wave.Preboot
{
    /// <summary>
    /// Summary description for WaitCardForm.
    /// </summary>
    internal class WaitCardForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Label label1;


        private System.ComponentModel.Container components = null;
        private Icredentials Cred;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private WaitForCardDelegate wait;
        /// <summary>
        /// These delegate types let the worker run CheckInsert asynchronously and re-post
        /// ShowProgress and SetResult to the UI thread with Control.BeginInvoke.
        /// </summary>
        private delegate void WaitForCardDelegate(int time);
        private delegate void ShowProgressDelegate(int totalTicks, int ticksSoFar);
        private delegate void SetResultDelegate(DialogResult result);

        const int ReaderAvailable = 1;
        const int CardInserted = 3;
        const int IsTorritixCard = 7;

        /// <summary>
        /// timeout is a wait in milliseconds. CheckInsert runs on a pool thread through the delegate's
        /// BeginInvoke, so the dialog stays responsive.
        /// </summary>
        public WaitCardForm(int timeout, Icredentials cred)
        {
            Application.EnableVisualStyles();
            this.UpdateStyles();
            
            Application.DoEvents();
            
            InitializeComponent();
            Cred = cred;
            // The delegate is kept in a field. BeginInvoke with a null callback and null state
            // starts polling as soon as the controls exist, before the form is shown.
            wait = new WaitForCardDelegate( CheckInsert );
            wait.BeginInvoke( timeout, null, null );
        }

        private void ShowProgress(int totalTicks, int ticksSoFar)
        {
            // On the UI thread the bar is set directly. From the worker the call is posted
            // asynchronously, so the worker does not wait for the UI thread.
            if (!progressBar.InvokeRequired)
            {
                progressBar.Maximum = totalTicks;
                progressBar.Value = ticksSoFar;
            }
            else
            {
                ShowProgressDelegate show = ShowProgress;
                this.BeginInvoke(show, new object[] { totalTicks, ticksSoFar });
            }
        }

        private void SetResult(DialogResult result)
        {
            // Like ShowProgress: the worker thread posts the result to the UI thread.
            if (!InvokeRequired)
            {
                // Assigning DialogResult on a form shown with ShowDialog closes it, and ShowDialog
                // returns that value.
                DialogResult = result;
            }
            else
            {
                SetResultDelegate set = SetResult;
                this.BeginInvoke(set, new object[] { result });
            }
        }
        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitCardForm));
            this.CancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // CancelButton
            // 
            this.CancelButton.AccessibleDescription = null;
            this.CancelButton.AccessibleName = null;
            resources.ApplyResources(this.CancelButton, "CancelButton");
            this.CancelButton.BackgroundImage = null;
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Font = null;
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // progressBar
            // 
            this.progressBar.AccessibleDescription = null;
            this.progressBar.AccessibleName = null;
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.BackgroundImage = null;
            this.progressBar.Font = null;
            this.progressBar.Name = "progressBar";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AccessibleDescription = null;
            this.tableLayoutPanel1.AccessibleName = null;
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackgroundImage = null;
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.CancelButton, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.progressBar, 0, 1);
            this.tableLayoutPanel1.Font = null;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // WaitCardForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitCardForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        public void CheckInsert( int time )
        {
            int totalTicks;
            int tick = 0;
            const int msec = 250;
            // Ticks are whole 250 ms steps. A 10000 ms timeout gives 40 ticks, about ten seconds
            // of polling. A timeout under 250 gives 0 ticks, so the loop is skipped and the result
            // is Cancel at once.
            for( totalTicks = time/msec; tick < totalTicks; ++tick ) 
            {
                // The dialog was closed, for example by Cancel: polling stops.
                if( IsDisposed || DialogResult != DialogResult.None )
                {
                    return;
                }
                // Any status at or above CardInserted counts, and that includes IsTorritixCard.
                if( Cred.GetCurrentSCStatus() >= CardInserted || tick == totalTicks ) 
                {
                    SetResult(DialogResult.OK);
                    return;
                }

                Thread.Sleep(msec);
                // Progress is shown after each sleep, using the tick just finished against a
                // maximum of totalTicks.
                ShowProgress(totalTicks, tick);
            }
            // Reached only when every tick passed without a card status at or above CardInserted.
            SetResult(DialogResult.Cancel);
        }
        private void CancelButton_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult closes the dialog and also makes the worker's next check stop
            // polling.
            DialogResult = DialogResult.Cancel;
        }
    }
}
