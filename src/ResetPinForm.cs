/*
 * Verifies a card's admin PIN and then resets the card, keeping an English keyboard layout while
 * the dialog is open. The OK handler checks the card status bits first, allows one retry of a
 * wrong PIN, and then runs the reset through a delegate on another thread while the UI thread
 * polls once a second and moves the progress bar. DialogResult None keeps the dialog open for
 * another try; OK or Abort closes it. The owned PrebootManager switches the layout to English on
 * activation and on any language change, and restores the earlier layout when the form closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using PBMCredentialManager;
using System.Diagnostics;

namespace Wave.Preboot
{
    /// <summary>
    /// Shown modally; the caller reads DialogResult, where OK means the card was reset.
    /// </summary>
    internal class ResetPinForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Two wrong PINs abort: the first raises the count to 1 and allows a retry, the second
        /// raises it to 2 and ends the dialog.
        /// </summary>
        private const int MaxFailureCount = 2;
        private const int ReaderAvailable = 1;
        private const int CardInserted = 3;
        /// <summary>
        /// All three low status bits must be set to pass the card check; a status of 3 passes the
        /// insertion check but fails this one.
        /// </summary>
        private const int IsTorritixCard = 7;

        #region Private data
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private ScanCodeTextBox pinTextBox;
        private System.Windows.Forms.Label enterPinLabel;
        private System.Windows.Forms.Label changePinLabel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        private Icredentials cred;
        private ProgressBar progressBar1;
        private Label ProgressLabel;

        private int _failureCount;
        private IPrebootManager prebootManager;
        /// <summary>
        /// While true, any input language change is forced back to English; cleared on close so the
        /// layout can be restored.
        /// </summary>
        private bool engLocaleLock;
        /// <summary>
        /// Kept in a field so EndInvoke runs on the same delegate that BeginInvoke started.
        /// </summary>
        private WaitForResetDelegate wait;
        private GroupBox groupBox1;
#endregion Private data
        private delegate void ShowProgressDelegate(int totalTicks, int ticksSoFar);
        private delegate int WaitForResetDelegate(String pin);
        /// <summary>
        /// Disables every top-level control, which also disables the children inside the panel and
        /// group box.
        /// </summary>
        private void DisableForm()
        {
            foreach (Control c in Controls)
            {
                c.Enabled = false;
            }
        }

        /// <summary>
        /// Sets the bar directly on the UI thread, or queues the same call there through
        /// BeginInvoke when reached from another thread.
        /// </summary>
        private void ShowProgress(int totalTicks, int ticksSoFar)
        {
            if (!this.progressBar1.InvokeRequired)
            {
                this.progressBar1.Maximum = totalTicks;
                this.progressBar1.Value = ticksSoFar;
            }
            else
            {
                ShowProgressDelegate show = new ShowProgressDelegate(ShowProgress);
                this.BeginInvoke(show, new object[] { totalTicks, ticksSoFar });
            }
        }
        private TableLayoutPanel tableLayoutPanel1;
        private IAsyncResult aResult;

        // the reset call
        private int ResetCard(String pin)
        {
            PBMCredentialManager.Ccredentials2 creds = new PBMCredentialManager.Ccredentials2Class();

            // True becomes 1 and false becomes 0, which okButton_Click compares with
            // ReaderAvailable (1) and 0.
            bool res = creds.ResetCard(pin);
            int result = Convert.ToInt32(res);
            return result;
        }
        /// <summary>
        /// Holds the reset outcome read back by EndInvoke; -1 until a reset has finished.
        /// </summary>
        private int result = -1;
        public ResetPinForm()
        {
            Application.EnableVisualStyles();
            this.UpdateStyles();
            Application.DoEvents();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.cred = new CcredentialsClass();
            // Creating the manager here captures the keyboard layout active before the form forces
            // English, which ResetPinForm_Closed restores.
            this.prebootManager = new PrebootManager();
            this.engLocaleLock = true;

            _failureCount = 0;
            // Lets Enter in the PIN box trigger the OK button.
            this.pinTextBox.KeyDown += new KeyEventHandler(OnKeyDown);
        }
        /// <summary>
        /// Clean up any resources being used.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResetPinForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.enterPinLabel = new System.Windows.Forms.Label();
            this.changePinLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pinTextBox = new ScanCodeTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // enterPinLabel
            // 
            resources.ApplyResources(this.enterPinLabel, "enterPinLabel");
            this.enterPinLabel.Name = "enterPinLabel";
            // 
            // changePinLabel
            // 
            resources.ApplyResources(this.changePinLabel, "changePinLabel");
            this.changePinLabel.Name = "changePinLabel";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Step = 1;
            // 
            // ProgressLabel
            // 
            resources.ApplyResources(this.ProgressLabel, "ProgressLabel");
            this.ProgressLabel.Name = "ProgressLabel";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.changePinLabel);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pinTextBox
            // 
            resources.ApplyResources(this.pinTextBox, "pinTextBox");
            this.pinTextBox.Name = "pinTextBox";
            this.pinTextBox.Text = "";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.pinTextBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.enterPinLabel, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ResetPinForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.ProgressLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResetPinForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.InputLanguageChanged += new System.Windows.Forms.InputLanguageChangedEventHandler(this.ResetPinForm_InputLanguageChanged);
            this.Closed += new System.EventHandler(this.ResetPinForm_Closed);
            this.Activated += new System.EventHandler(this.ResetPinForm_Activated);
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is ignored while OK is disabled, so no second reset starts during one in
            // progress.
            if (
                (e.KeyCode == Keys.Return)
                &&
                this.okButton.Enabled
                )
            {
                this.okButton.Focus();
                this.okButton.PerformClick();
            }
        }

        /// <summary>
        /// Any exception, including one rethrown by EndInvoke from the reset thread, is logged and
        /// closes the dialog with Abort.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                int status = cred.GetCurrentSCStatus();
                // Without both the reader and the card bits no card is present. The wait form runs
                // for 10000 ms, and the dialog stays open.
                if ((status & CardInserted) != CardInserted)
                {
                    // The wait form gets the same credential object so it can poll the card
                    // status.
                    WaitCardForm waitForm = new WaitCardForm(10000, cred);
                    waitForm.ShowDialog();
                    this.DialogResult = DialogResult.None;
                }
                else if ((status & IsTorritixCard) != IsTorritixCard)
                {
                    // A card that fails the format bits gets a message and the dialog stays open
                    // for another attempt.
                    string text = Resource.strUnformattedCardMsg + " " + Resource.strTryAgainCardMsg;

                    Wave.Globalization.MessageBox.Show(text, Resource.strUnformattedCard);
                    this.DialogResult = DialogResult.None;
                }
                else
                {
                    // Verify PIN
                    bool success = cred.VerifyAdminPin(pinTextBox.Text);
                    if (!success)
                    {
                        // Prefix increment, so the count is raised before it is compared with the
                        // limit.
                        if (++_failureCount < MaxFailureCount)
                        {
                            Wave.Globalization.MessageBox.Show(Resource.strReEnterPin2, Resource.TitleReEnterPin2);
                            pinTextBox.Text = "";
                            pinTextBox.Focus();
                            this.DialogResult = DialogResult.None;
                        }
                        else
                        {
                            Wave.Globalization.MessageBox.Show(Resource.strExceedOldPinAttempts, Resource.TitleExceededAttempt);
                            this.DialogResult = DialogResult.Abort;
                        }
                        return;
                    }
                    // Every input is disabled before the reset starts so it cannot be started
                    // again or cancelled halfway.
                    okButton.Enabled = false;
                    cancelButton.Enabled = false;

                    progressBar1.Visible = true;
                    ProgressLabel.Visible = true;

                    ProgressLabel.Text = Resource.strWaitResetCard;
                    pinTextBox.Enabled = false;

                    // see changes
                    this.Refresh();

                    // The bar spans 60 one-second ticks and wraps to 0 after 60, so it animates
                    // but does not measure the reset.
                    int totalTicks = 60;    // seconds
                    int ticksSoFar = 0;

                    wait = new WaitForResetDelegate(ResetCard);
                    // The PIN is read before the delegate runs and passed as its argument.
                    this.aResult = wait.BeginInvoke(pinTextBox.Text, null, null);

                    // we need to simulate progress meter
                    while (this.aResult.IsCompleted == false)
                    {
                        // Called on the UI thread, so ShowProgress updates the bar directly.
                        ShowProgress(totalTicks, ticksSoFar);
                        ticksSoFar++;
                        if (ticksSoFar == totalTicks) ticksSoFar = 0;
                        Thread.Sleep(1000);
                    }

                    // Shows a full bar once the reset completes, whatever tick the loop stopped
                    // on.
                    progressBar1.Value = totalTicks;
                    // Returns ResetCard's value, or rethrows its exception into the catch below.
                    this.result = wait.EndInvoke(this.aResult);

                    // 1 means the reset succeeded, 0 that it failed; any other value is reported
                    // as a timeout.
                    if (result == ReaderAvailable)
                    {
                        Wave.Globalization.MessageBox.Show(Resource.strSuccessResetCard, Resource.strPBM);
                        this.DialogResult = DialogResult.OK;
                    }
                    else if (result == 0)
                    {
                        Wave.Globalization.MessageBox.Show(Resource.strFailResetCard, Resource.strPBM);
                        this.DialogResult = DialogResult.Abort;
                    }
                    else
                    {
                        Wave.Globalization.MessageBox.Show(Resource.strTimeoutReset, Resource.strPBM);
                        this.DialogResult = DialogResult.Abort;
                    }
                }
            }
            catch (Exception ex)
            {
                PrebootLog.GetLog().WriteError(ex.StackTrace);
                this.DialogResult = DialogResult.Abort;
            }

        }

        private void ResetPinForm_InputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
        {
            // Only switches back when the lock is on and the new layout's language is not English.
            if (engLocaleLock && !prebootManager.isLayoutEnglish())
            {
                prebootManager.LoadEnglishLayout();             
            }
        }

        private void ResetPinForm_Closed(object sender, System.EventArgs e)
        {
            // Cleared first so restoring the old layout is not reversed by the language-change
            // handler.
            engLocaleLock = false;
            prebootManager.LoadPreviousLayout();
        }

        private void ResetPinForm_Activated(object sender, System.EventArgs e)
        {
            // Runs on every activation; if English cannot be loaded the form is disabled, a
            // warning is shown and the dialog closes.
            if (!prebootManager.LoadEnglishLayout())
            {
                DisableForm();
                Wave.Globalization.MessageBox.Show(Resource.TitleWarning + ": " + Resource.strBlocked, Resource.TitleWarning);
                this.Close();              
                return;
            }

        }

        protected override void OnShown(EventArgs e)
        {
            // Puts the caret in the PIN box as soon as the dialog first appears.
            pinTextBox.Focus();
            base.OnShown(e);
        }
    }
}
