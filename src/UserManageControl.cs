/*
 * Shows a password-gated table of users enrolled for pre-boot authentication and lets an
 * administrator enroll, re-enroll or delete them from a context menu. InitializeButtons creates
 * the two managers the other methods use and decides whether the password boxes are offered. The
 * TextChanged handler arms the submit button, and SubmitButton_Click checks the passwords through
 * the manager before calling BindUserDataToGrid. Binding first fills the grid with one placeholder
 * row per enrolled count, then starts FillUserArray on a pool thread; that method walks local and
 * domain accounts and hands each one to ReplaceUserInfo, which claims a placeholder under a shared
 * mutex. A completed enroll, update or delete rebinds the grid, and each bind first waits for any
 * earlier lookup to finish.
 */
namespace Wave.Preboot {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
    using System.Resources;
    using System.DirectoryServices;

	/// <summary>
	/// InitializeButtons must run before any handler here, because it creates torritixManager and
	/// prebootManager, which the handlers dereference.
	/// </summary>
	public class UserManageControl : System.Windows.Forms.UserControl {

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.ContextMenu UserMngmtContextMenu;
        private System.Windows.Forms.MenuItem EnrollMenuItem;
        private System.Windows.Forms.MenuItem UpdateEnrollMenuItem;
        private System.Windows.Forms.MenuItem DeleteUserMenuItem;
        private System.Windows.Forms.Label EnterPasswordLabel;
        private System.Windows.Forms.Label HDPasswordLabel;
        private System.Windows.Forms.Label AdSysPasswordLabel;
        private ScanCodeTextBox HardDiskPasswordTextBox;
        private ScanCodeTextBox AdminPasswordTextBox;
        private System.Windows.Forms.Button SubmitButton;

        /// <summary>
        /// Handle of the FillUserArray call started by the last bind. Its AsyncState holds the
        /// delegate, so BindUserDataToGrid can end the call. It is null when no lookup is pending
        /// or the last one was already ended.
        /// </summary>
        private IAsyncResult aResult;
        private delegate void FillUserArrayDelegate();
        private PrebootManager prebootManager;
        private TorritixManager torritixManager;
        private CardManager cardManager;
        private UserDataGrid userDataGrid;
        /// <summary>
        /// Holds one UserInfo per enrolled slot and is built fresh on each bind and shared with the
        /// pool thread. A grid row index equals its list index, and the delete and update handlers
        /// rely on this.
        /// </summary>
        private ArrayList userArrayList;
        /// <summary>
        /// Counts failed submit attempts since the last success or lockout; reaching three disables
        /// the control.
        /// </summary>
        private int countEnter;
        private System.Windows.Forms.GroupBox UserGridGroupBox;
        private System.Windows.Forms.Label UserGridLabel;
        /// <summary>
        /// Submit button positions: the designer location, used when the hard-disk box is shown,
        /// and the same spot 40 pixels higher, used when that box is hidden.
        /// </summary>
        private Point submitButtonOrg;
        private Point submitButtonMoveUp;
        private static System.Threading.Mutex fillUserMutex;

		public UserManageControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            try
            {
                // This mutex serializes ReplaceUserInfo, which runs on a thread-pool thread
                // started from BindUserDataToGrid. The field is static, so it is made once, by the
                // first instance, and shared by all instances.
                if ( fillUserMutex == null )
                    fillUserMutex = new System.Threading.Mutex ( );
                // Both points are copied after InitializeComponent has placed the button; for
                // example, a button at (120, 200) gives submitButtonOrg (120, 200) and
                // submitButtonMoveUp (120, 160).
                submitButtonOrg.X = this.SubmitButton.Location.X;
                submitButtonOrg.Y = this.SubmitButton.Location.Y;
                submitButtonMoveUp.X = this.SubmitButton.Location.X;
                submitButtonMoveUp.Y = this.SubmitButton.Location.Y-40;
            }
            catch (Exception e )
            {
                // Failures here are only logged, so construction still completes.
                PrebootLog.GetLog ( ).WriteError ( e.StackTrace );
            }
		}

        //Clean up any resources being used.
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
        private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UserManageControl));
            this.userDataGrid = new UserDataGrid();
            this.UserMngmtContextMenu = new System.Windows.Forms.ContextMenu();
            this.UpdateEnrollMenuItem = new System.Windows.Forms.MenuItem();
            this.EnrollMenuItem = new System.Windows.Forms.MenuItem();
            this.DeleteUserMenuItem = new System.Windows.Forms.MenuItem();
            this.EnterPasswordLabel = new System.Windows.Forms.Label();
            this.HDPasswordLabel = new System.Windows.Forms.Label();
            this.AdSysPasswordLabel = new System.Windows.Forms.Label();
            this.HardDiskPasswordTextBox = new ScanCodeTextBox();
            this.AdminPasswordTextBox = new ScanCodeTextBox();
            this.SubmitButton = new System.Windows.Forms.Button();
            this.UserGridGroupBox = new System.Windows.Forms.GroupBox();
            this.UserGridLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.userDataGrid)).BeginInit();
            this.UserGridGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // userDataGrid
            // 
            this.userDataGrid.AccessibleDescription = resources.GetString("userDataGrid.AccessibleDescription");
            this.userDataGrid.AccessibleName = resources.GetString("userDataGrid.AccessibleName");
            this.userDataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("userDataGrid.Anchor")));
            this.userDataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.userDataGrid.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("userDataGrid.BackgroundImage")));
            this.userDataGrid.CaptionFont = ((System.Drawing.Font)(resources.GetObject("userDataGrid.CaptionFont")));
            this.userDataGrid.CaptionText = resources.GetString("userDataGrid.CaptionText");
            this.userDataGrid.CaptionVisible = false;
            this.userDataGrid.ContextMenu = this.UserMngmtContextMenu;
            this.userDataGrid.DataMember = "";
            this.userDataGrid.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("userDataGrid.Dock")));
            this.userDataGrid.Enabled = ((bool)(resources.GetObject("userDataGrid.Enabled")));
            this.userDataGrid.Font = ((System.Drawing.Font)(resources.GetObject("userDataGrid.Font")));
            this.userDataGrid.GridLineColor = System.Drawing.SystemColors.ActiveCaption;
            this.userDataGrid.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
            this.userDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.userDataGrid.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("userDataGrid.ImeMode")));
            this.userDataGrid.Location = ((System.Drawing.Point)(resources.GetObject("userDataGrid.Location")));
            this.userDataGrid.Name = "userDataGrid";
            this.userDataGrid.ParentRowsVisible = false;
            this.userDataGrid.ReadOnly = true;
            this.userDataGrid.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("userDataGrid.RightToLeft")));
            this.userDataGrid.RowHeadersVisible = false;
            this.userDataGrid.Size = ((System.Drawing.Size)(resources.GetObject("userDataGrid.Size")));
            this.userDataGrid.TabIndex = ((int)(resources.GetObject("userDataGrid.TabIndex")));
            this.userDataGrid.Visible = ((bool)(resources.GetObject("userDataGrid.Visible")));
            this.userDataGrid.CurrentCellChanged += new System.EventHandler(this.userDataGrid_CurrentCellChanged);
            // 
            // UserMngmtContextMenu
            // 
            this.UserMngmtContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.UpdateEnrollMenuItem,
            this.EnrollMenuItem,
            this.DeleteUserMenuItem});
            this.UserMngmtContextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UserMngmtContextMenu.RightToLeft")));
            this.UserMngmtContextMenu.Popup += new System.EventHandler(this.UserMngmtContextMenu_Popup);
            // 
            // UpdateEnrollMenuItem
            // 
            this.UpdateEnrollMenuItem.Enabled = ((bool)(resources.GetObject("UpdateEnrollMenuItem.Enabled")));
            this.UpdateEnrollMenuItem.Index = 0;
            this.UpdateEnrollMenuItem.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("UpdateEnrollMenuItem.Shortcut")));
            this.UpdateEnrollMenuItem.ShowShortcut = ((bool)(resources.GetObject("UpdateEnrollMenuItem.ShowShortcut")));
            this.UpdateEnrollMenuItem.Text = resources.GetString("UpdateEnrollMenuItem.Text");
            this.UpdateEnrollMenuItem.Visible = ((bool)(resources.GetObject("UpdateEnrollMenuItem.Visible")));
            this.UpdateEnrollMenuItem.Click += new System.EventHandler(this.UpdateEnrollMenuItem_Click);
            // 
            // EnrollMenuItem
            // 
            this.EnrollMenuItem.Enabled = ((bool)(resources.GetObject("EnrollMenuItem.Enabled")));
            this.EnrollMenuItem.Index = 1;
            this.EnrollMenuItem.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("EnrollMenuItem.Shortcut")));
            this.EnrollMenuItem.ShowShortcut = ((bool)(resources.GetObject("EnrollMenuItem.ShowShortcut")));
            this.EnrollMenuItem.Text = resources.GetString("EnrollMenuItem.Text");
            this.EnrollMenuItem.Visible = ((bool)(resources.GetObject("EnrollMenuItem.Visible")));
            this.EnrollMenuItem.Click += new System.EventHandler(this.EnrollMenuItem_Click);
            // 
            // DeleteUserMenuItem
            // 
            this.DeleteUserMenuItem.Enabled = ((bool)(resources.GetObject("DeleteUserMenuItem.Enabled")));
            this.DeleteUserMenuItem.Index = 2;
            this.DeleteUserMenuItem.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("DeleteUserMenuItem.Shortcut")));
            this.DeleteUserMenuItem.ShowShortcut = ((bool)(resources.GetObject("DeleteUserMenuItem.ShowShortcut")));
            this.DeleteUserMenuItem.Text = resources.GetString("DeleteUserMenuItem.Text");
            this.DeleteUserMenuItem.Visible = ((bool)(resources.GetObject("DeleteUserMenuItem.Visible")));
            this.DeleteUserMenuItem.Click += new System.EventHandler(this.DeleteUserMenuItem_Click);
            // 
            // EnterPasswordLabel
            // 
            this.EnterPasswordLabel.AccessibleDescription = resources.GetString("EnterPasswordLabel.AccessibleDescription");
            this.EnterPasswordLabel.AccessibleName = resources.GetString("EnterPasswordLabel.AccessibleName");
            this.EnterPasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("EnterPasswordLabel.Anchor")));
            this.EnterPasswordLabel.AutoSize = ((bool)(resources.GetObject("EnterPasswordLabel.AutoSize")));
            this.EnterPasswordLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("EnterPasswordLabel.Dock")));
            this.EnterPasswordLabel.Enabled = ((bool)(resources.GetObject("EnterPasswordLabel.Enabled")));
            this.EnterPasswordLabel.Font = ((System.Drawing.Font)(resources.GetObject("EnterPasswordLabel.Font")));
            this.EnterPasswordLabel.Image = ((System.Drawing.Image)(resources.GetObject("EnterPasswordLabel.Image")));
            this.EnterPasswordLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("EnterPasswordLabel.ImageAlign")));
            this.EnterPasswordLabel.ImageIndex = ((int)(resources.GetObject("EnterPasswordLabel.ImageIndex")));
            this.EnterPasswordLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("EnterPasswordLabel.ImeMode")));
            this.EnterPasswordLabel.Location = ((System.Drawing.Point)(resources.GetObject("EnterPasswordLabel.Location")));
            this.EnterPasswordLabel.Name = "EnterPasswordLabel";
            this.EnterPasswordLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("EnterPasswordLabel.RightToLeft")));
            this.EnterPasswordLabel.Size = ((System.Drawing.Size)(resources.GetObject("EnterPasswordLabel.Size")));
            this.EnterPasswordLabel.TabIndex = ((int)(resources.GetObject("EnterPasswordLabel.TabIndex")));
            this.EnterPasswordLabel.Text = resources.GetString("EnterPasswordLabel.Text");
            this.EnterPasswordLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("EnterPasswordLabel.TextAlign")));
            this.EnterPasswordLabel.Visible = ((bool)(resources.GetObject("EnterPasswordLabel.Visible")));
            // 
            // HDPasswordLabel
            // 
            this.HDPasswordLabel.AccessibleDescription = resources.GetString("HDPasswordLabel.AccessibleDescription");
            this.HDPasswordLabel.AccessibleName = resources.GetString("HDPasswordLabel.AccessibleName");
            this.HDPasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("HDPasswordLabel.Anchor")));
            this.HDPasswordLabel.AutoSize = ((bool)(resources.GetObject("HDPasswordLabel.AutoSize")));
            this.HDPasswordLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("HDPasswordLabel.Dock")));
            this.HDPasswordLabel.Enabled = ((bool)(resources.GetObject("HDPasswordLabel.Enabled")));
            this.HDPasswordLabel.Font = ((System.Drawing.Font)(resources.GetObject("HDPasswordLabel.Font")));
            this.HDPasswordLabel.Image = ((System.Drawing.Image)(resources.GetObject("HDPasswordLabel.Image")));
            this.HDPasswordLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("HDPasswordLabel.ImageAlign")));
            this.HDPasswordLabel.ImageIndex = ((int)(resources.GetObject("HDPasswordLabel.ImageIndex")));
            this.HDPasswordLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("HDPasswordLabel.ImeMode")));
            this.HDPasswordLabel.Location = ((System.Drawing.Point)(resources.GetObject("HDPasswordLabel.Location")));
            this.HDPasswordLabel.Name = "HDPasswordLabel";
            this.HDPasswordLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("HDPasswordLabel.RightToLeft")));
            this.HDPasswordLabel.Size = ((System.Drawing.Size)(resources.GetObject("HDPasswordLabel.Size")));
            this.HDPasswordLabel.TabIndex = ((int)(resources.GetObject("HDPasswordLabel.TabIndex")));
            this.HDPasswordLabel.Text = resources.GetString("HDPasswordLabel.Text");
            this.HDPasswordLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("HDPasswordLabel.TextAlign")));
            this.HDPasswordLabel.Visible = ((bool)(resources.GetObject("HDPasswordLabel.Visible")));
            // 
            // AdSysPasswordLabel
            // 
            this.AdSysPasswordLabel.AccessibleDescription = resources.GetString("AdSysPasswordLabel.AccessibleDescription");
            this.AdSysPasswordLabel.AccessibleName = resources.GetString("AdSysPasswordLabel.AccessibleName");
            this.AdSysPasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("AdSysPasswordLabel.Anchor")));
            this.AdSysPasswordLabel.AutoSize = ((bool)(resources.GetObject("AdSysPasswordLabel.AutoSize")));
            this.AdSysPasswordLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("AdSysPasswordLabel.Dock")));
            this.AdSysPasswordLabel.Enabled = ((bool)(resources.GetObject("AdSysPasswordLabel.Enabled")));
            this.AdSysPasswordLabel.Font = ((System.Drawing.Font)(resources.GetObject("AdSysPasswordLabel.Font")));
            this.AdSysPasswordLabel.Image = ((System.Drawing.Image)(resources.GetObject("AdSysPasswordLabel.Image")));
            this.AdSysPasswordLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AdSysPasswordLabel.ImageAlign")));
            this.AdSysPasswordLabel.ImageIndex = ((int)(resources.GetObject("AdSysPasswordLabel.ImageIndex")));
            this.AdSysPasswordLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("AdSysPasswordLabel.ImeMode")));
            this.AdSysPasswordLabel.Location = ((System.Drawing.Point)(resources.GetObject("AdSysPasswordLabel.Location")));
            this.AdSysPasswordLabel.Name = "AdSysPasswordLabel";
            this.AdSysPasswordLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("AdSysPasswordLabel.RightToLeft")));
            this.AdSysPasswordLabel.Size = ((System.Drawing.Size)(resources.GetObject("AdSysPasswordLabel.Size")));
            this.AdSysPasswordLabel.TabIndex = ((int)(resources.GetObject("AdSysPasswordLabel.TabIndex")));
            this.AdSysPasswordLabel.Text = resources.GetString("AdSysPasswordLabel.Text");
            this.AdSysPasswordLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AdSysPasswordLabel.TextAlign")));
            this.AdSysPasswordLabel.Visible = ((bool)(resources.GetObject("AdSysPasswordLabel.Visible")));
            // 
            // HardDiskPasswordTextBox
            // 
            this.HardDiskPasswordTextBox.AccessibleDescription = resources.GetString("HardDiskPasswordTextBox.AccessibleDescription");
            this.HardDiskPasswordTextBox.AccessibleName = resources.GetString("HardDiskPasswordTextBox.AccessibleName");
            this.HardDiskPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("HardDiskPasswordTextBox.Anchor")));
            this.HardDiskPasswordTextBox.AutoSize = ((bool)(resources.GetObject("HardDiskPasswordTextBox.AutoSize")));
            this.HardDiskPasswordTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HardDiskPasswordTextBox.BackgroundImage")));
            this.HardDiskPasswordTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("HardDiskPasswordTextBox.Dock")));
            this.HardDiskPasswordTextBox.Enabled = ((bool)(resources.GetObject("HardDiskPasswordTextBox.Enabled")));
            this.HardDiskPasswordTextBox.Font = ((System.Drawing.Font)(resources.GetObject("HardDiskPasswordTextBox.Font")));
            this.HardDiskPasswordTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("HardDiskPasswordTextBox.ImeMode")));
            this.HardDiskPasswordTextBox.Location = ((System.Drawing.Point)(resources.GetObject("HardDiskPasswordTextBox.Location")));
            this.HardDiskPasswordTextBox.MaxLength = ((int)(resources.GetObject("HardDiskPasswordTextBox.MaxLength")));
            this.HardDiskPasswordTextBox.Multiline = ((bool)(resources.GetObject("HardDiskPasswordTextBox.Multiline")));
            this.HardDiskPasswordTextBox.Name = "HardDiskPasswordTextBox";
            this.HardDiskPasswordTextBox.PasswordChar = ((char)(resources.GetObject("HardDiskPasswordTextBox.PasswordChar")));
            this.HardDiskPasswordTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("HardDiskPasswordTextBox.RightToLeft")));
            this.HardDiskPasswordTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("HardDiskPasswordTextBox.ScrollBars")));
            this.HardDiskPasswordTextBox.Size = ((System.Drawing.Size)(resources.GetObject("HardDiskPasswordTextBox.Size")));
            this.HardDiskPasswordTextBox.TabIndex = ((int)(resources.GetObject("HardDiskPasswordTextBox.TabIndex")));
            this.HardDiskPasswordTextBox.Text = resources.GetString("HardDiskPasswordTextBox.Text");
            this.HardDiskPasswordTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("HardDiskPasswordTextBox.TextAlign")));
            this.HardDiskPasswordTextBox.Visible = ((bool)(resources.GetObject("HardDiskPasswordTextBox.Visible")));
            this.HardDiskPasswordTextBox.WordWrap = ((bool)(resources.GetObject("HardDiskPasswordTextBox.WordWrap")));
            this.HardDiskPasswordTextBox.TextChanged += new System.EventHandler(this.AdminPasswordTextBox_TextChanged);
            // 
            // AdminPasswordTextBox
            // 
            this.AdminPasswordTextBox.AccessibleDescription = resources.GetString("AdminPasswordTextBox.AccessibleDescription");
            this.AdminPasswordTextBox.AccessibleName = resources.GetString("AdminPasswordTextBox.AccessibleName");
            this.AdminPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("AdminPasswordTextBox.Anchor")));
            this.AdminPasswordTextBox.AutoSize = ((bool)(resources.GetObject("AdminPasswordTextBox.AutoSize")));
            this.AdminPasswordTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("AdminPasswordTextBox.BackgroundImage")));
            this.AdminPasswordTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("AdminPasswordTextBox.Dock")));
            this.AdminPasswordTextBox.Enabled = ((bool)(resources.GetObject("AdminPasswordTextBox.Enabled")));
            this.AdminPasswordTextBox.Font = ((System.Drawing.Font)(resources.GetObject("AdminPasswordTextBox.Font")));
            this.AdminPasswordTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("AdminPasswordTextBox.ImeMode")));
            this.AdminPasswordTextBox.Location = ((System.Drawing.Point)(resources.GetObject("AdminPasswordTextBox.Location")));
            this.AdminPasswordTextBox.MaxLength = ((int)(resources.GetObject("AdminPasswordTextBox.MaxLength")));
            this.AdminPasswordTextBox.Multiline = ((bool)(resources.GetObject("AdminPasswordTextBox.Multiline")));
            this.AdminPasswordTextBox.Name = "AdminPasswordTextBox";
            this.AdminPasswordTextBox.PasswordChar = ((char)(resources.GetObject("AdminPasswordTextBox.PasswordChar")));
            this.AdminPasswordTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("AdminPasswordTextBox.RightToLeft")));
            this.AdminPasswordTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("AdminPasswordTextBox.ScrollBars")));
            this.AdminPasswordTextBox.Size = ((System.Drawing.Size)(resources.GetObject("AdminPasswordTextBox.Size")));
            this.AdminPasswordTextBox.TabIndex = ((int)(resources.GetObject("AdminPasswordTextBox.TabIndex")));
            this.AdminPasswordTextBox.Text = resources.GetString("AdminPasswordTextBox.Text");
            this.AdminPasswordTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("AdminPasswordTextBox.TextAlign")));
            this.AdminPasswordTextBox.Visible = ((bool)(resources.GetObject("AdminPasswordTextBox.Visible")));
            this.AdminPasswordTextBox.WordWrap = ((bool)(resources.GetObject("AdminPasswordTextBox.WordWrap")));
            this.AdminPasswordTextBox.TextChanged += new System.EventHandler(this.AdminPasswordTextBox_TextChanged);
            // 
            // SubmitButton
            // 
            this.SubmitButton.AccessibleDescription = resources.GetString("SubmitButton.AccessibleDescription");
            this.SubmitButton.AccessibleName = resources.GetString("SubmitButton.AccessibleName");
            this.SubmitButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("SubmitButton.Anchor")));
            this.SubmitButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("SubmitButton.BackgroundImage")));
            this.SubmitButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("SubmitButton.Dock")));
            this.SubmitButton.Enabled = ((bool)(resources.GetObject("SubmitButton.Enabled")));
            this.SubmitButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("SubmitButton.FlatStyle")));
            this.SubmitButton.Font = ((System.Drawing.Font)(resources.GetObject("SubmitButton.Font")));
            this.SubmitButton.Image = ((System.Drawing.Image)(resources.GetObject("SubmitButton.Image")));
            this.SubmitButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("SubmitButton.ImageAlign")));
            this.SubmitButton.ImageIndex = ((int)(resources.GetObject("SubmitButton.ImageIndex")));
            this.SubmitButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("SubmitButton.ImeMode")));
            this.SubmitButton.Location = ((System.Drawing.Point)(resources.GetObject("SubmitButton.Location")));
            this.SubmitButton.Name = "SubmitButton";
            this.SubmitButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("SubmitButton.RightToLeft")));
            this.SubmitButton.Size = ((System.Drawing.Size)(resources.GetObject("SubmitButton.Size")));
            this.SubmitButton.TabIndex = ((int)(resources.GetObject("SubmitButton.TabIndex")));
            this.SubmitButton.Text = resources.GetString("SubmitButton.Text");
            this.SubmitButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("SubmitButton.TextAlign")));
            this.SubmitButton.Visible = ((bool)(resources.GetObject("SubmitButton.Visible")));
            this.SubmitButton.Click += new System.EventHandler(this.SubmitButton_Click);
            // 
            // UserGridGroupBox
            // 
            this.UserGridGroupBox.AccessibleDescription = resources.GetString("UserGridGroupBox.AccessibleDescription");
            this.UserGridGroupBox.AccessibleName = resources.GetString("UserGridGroupBox.AccessibleName");
            this.UserGridGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("UserGridGroupBox.Anchor")));
            this.UserGridGroupBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("UserGridGroupBox.BackgroundImage")));
            this.UserGridGroupBox.Controls.Add(this.UserGridLabel);
            this.UserGridGroupBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("UserGridGroupBox.Dock")));
            this.UserGridGroupBox.Enabled = ((bool)(resources.GetObject("UserGridGroupBox.Enabled")));
            this.UserGridGroupBox.Font = ((System.Drawing.Font)(resources.GetObject("UserGridGroupBox.Font")));
            this.UserGridGroupBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("UserGridGroupBox.ImeMode")));
            this.UserGridGroupBox.Location = ((System.Drawing.Point)(resources.GetObject("UserGridGroupBox.Location")));
            this.UserGridGroupBox.Name = "UserGridGroupBox";
            this.UserGridGroupBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UserGridGroupBox.RightToLeft")));
            this.UserGridGroupBox.Size = ((System.Drawing.Size)(resources.GetObject("UserGridGroupBox.Size")));
            this.UserGridGroupBox.TabIndex = ((int)(resources.GetObject("UserGridGroupBox.TabIndex")));
            this.UserGridGroupBox.TabStop = false;
            this.UserGridGroupBox.Text = resources.GetString("UserGridGroupBox.Text");
            this.UserGridGroupBox.Visible = ((bool)(resources.GetObject("UserGridGroupBox.Visible")));
            // 
            // UserGridLabel
            // 
            this.UserGridLabel.AccessibleDescription = resources.GetString("UserGridLabel.AccessibleDescription");
            this.UserGridLabel.AccessibleName = resources.GetString("UserGridLabel.AccessibleName");
            this.UserGridLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("UserGridLabel.Anchor")));
            this.UserGridLabel.AutoSize = ((bool)(resources.GetObject("UserGridLabel.AutoSize")));
            this.UserGridLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("UserGridLabel.Dock")));
            this.UserGridLabel.Enabled = ((bool)(resources.GetObject("UserGridLabel.Enabled")));
            this.UserGridLabel.Font = ((System.Drawing.Font)(resources.GetObject("UserGridLabel.Font")));
            this.UserGridLabel.Image = ((System.Drawing.Image)(resources.GetObject("UserGridLabel.Image")));
            this.UserGridLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UserGridLabel.ImageAlign")));
            this.UserGridLabel.ImageIndex = ((int)(resources.GetObject("UserGridLabel.ImageIndex")));
            this.UserGridLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("UserGridLabel.ImeMode")));
            this.UserGridLabel.Location = ((System.Drawing.Point)(resources.GetObject("UserGridLabel.Location")));
            this.UserGridLabel.Name = "UserGridLabel";
            this.UserGridLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UserGridLabel.RightToLeft")));
            this.UserGridLabel.Size = ((System.Drawing.Size)(resources.GetObject("UserGridLabel.Size")));
            this.UserGridLabel.TabIndex = ((int)(resources.GetObject("UserGridLabel.TabIndex")));
            this.UserGridLabel.Text = resources.GetString("UserGridLabel.Text");
            this.UserGridLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UserGridLabel.TextAlign")));
            this.UserGridLabel.Visible = ((bool)(resources.GetObject("UserGridLabel.Visible")));
            // 
            // UserManageControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.userDataGrid);
            this.Controls.Add(this.UserGridGroupBox);
            this.Controls.Add(this.SubmitButton);
            this.Controls.Add(this.EnterPasswordLabel);
            this.Controls.Add(this.HDPasswordLabel);
            this.Controls.Add(this.AdSysPasswordLabel);
            this.Controls.Add(this.HardDiskPasswordTextBox);
            this.Controls.Add(this.AdminPasswordTextBox);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UserManageControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            ((System.ComponentModel.ISupportInitialize)(this.userDataGrid)).EndInit();
            this.UserGridGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Resets the page to its locked state and enables input only for an administrator on a
        /// machine with a system password. With admin rights and a system password, the boxes are
        /// enabled and InitializePwdBoxes shapes them. With admin rights but no system password,
        /// the boxes are disabled and a warning is shown; without admin rights they are disabled
        /// silently. In all three cases the grid is first unbound and disabled, so earlier results
        /// do not stay visible. Each call also replaces the managers that the other methods use.
        /// </summary>
        public void InitializeButtons() {
            try
            {
                this.torritixManager = new TorritixManager();
                this.prebootManager = new PrebootManager();

                bool adminPrivilege = prebootManager.checkAdminPrivilege();
                bool passwordEnabled = this.torritixManager.isPasswordSet(PasswordType.SystemPassword);

                // A new session starts with the full allowance of three attempts.
                this.countEnter = 0;

                UserGridLabel.Text = Resource.strUserGridLabel1;
                this.userDataGrid.DataSource = null;
                this.userDataGrid.TableStyles.Clear();
                this.userDataGrid.Enabled = false;
                if (adminPrivilege && passwordEnabled == true)
                {
                    //Status is System
                    this.HardDiskPasswordTextBox.Enabled = true;
                    this.AdminPasswordTextBox.Enabled = true;
                    this.SubmitButton.Enabled = true;
                }
                else if (adminPrivilege && passwordEnabled == false)
                {
                    this.HardDiskPasswordTextBox.Enabled = false;
                    this.AdminPasswordTextBox.Enabled = false;
                    this.SubmitButton.Enabled = false;

                    MessageBox.Show(Resource.strSysPwdUnsetUserPage, Resource.TitleWarning);
                    return;
                }
                else
                {
                    this.HardDiskPasswordTextBox.Enabled = false;
                    this.AdminPasswordTextBox.Enabled = false;
                    this.SubmitButton.Enabled = false;
                    return;
                }
                // Reached only in the first case. It also clears the boxes and turns the submit
                // button off again until text is typed.
                InitializePwdBoxes();
            }
            catch ( Exception e )
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
        }

        /// <summary>
        /// Picks the boxes, labels and button position that fit the passwords the manager reports
        /// as set. When an internal disk password exists, the disk box is shown and the button sits
        /// at its designer spot; otherwise the box is hidden and the button moves up into the gap.
        /// When both admin and system passwords exist, AdminRequiredForEnrollment decides whether
        /// the first box asks for the admin password only or accepts either one. When neither is
        /// set, nothing is changed.
        /// </summary>
        private void InitializePwdBoxes() {
            this.AdminPasswordTextBox.Focus();

            // Earlier entries are cleared so a new session never submits text left from a previous
            // one.
            this.AdminPasswordTextBox.ResetText();
            this.HardDiskPasswordTextBox.ResetText();

            // The button starts disabled here; the TextChanged handler turns it on once the boxes
            // it needs are filled.
            SubmitButton.Enabled = false;

            if (torritixManager.isPasswordSet(PasswordType.AdminPassword))
            {
                if (torritixManager.isPasswordSet(PasswordType.SystemPassword))
                {
                    if (torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                    {
                        HDPasswordLabel.Visible = true;
                        HardDiskPasswordTextBox.Visible = true;
                        SubmitButton.Location = submitButtonOrg;
                        if (torritixManager.AdminRequiredForEnrollment)
                        {
                            EnterPasswordLabel.Text = Resource.strEnterAdminAndHDDPwd;
                            AdSysPasswordLabel.Text = Resource.strAdminPassword;
                        }
                        else
                        {
                            EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
                            AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
                        }
                    }
                    else if (!torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                    {
                        HDPasswordLabel.Visible = false;
                        HardDiskPasswordTextBox.Visible = false;
                        SubmitButton.Location = submitButtonMoveUp;
                        if (torritixManager.AdminRequiredForEnrollment)
                        {
                            EnterPasswordLabel.Text = Resource.strEnterAdminPwd;
                            AdSysPasswordLabel.Text = Resource.strAdminPassword;
                        }
                        else
                        {
                            EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
                            AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
                        }
                    }
                }
                else if (!torritixManager.isPasswordSet(PasswordType.SystemPassword))
                {
                    // With an admin password but no system password, only the texts change; the
                    // disk box visibility and the button position stay as they were.
                    EnterPasswordLabel.Text = Resource.strEnterAdminAndHDDPwd;
                    AdSysPasswordLabel.Text = Resource.strAdminPassword;
                }
            }
            else if (torritixManager.isPasswordSet(PasswordType.SystemPassword))
            {
                if (torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                {
                    HDPasswordLabel.Visible = true;
                    HardDiskPasswordTextBox.Visible = true;
                    SubmitButton.Location = submitButtonOrg;
                    EnterPasswordLabel.Text = Resource.strEnterSystemAndHDDPwd;
                    AdSysPasswordLabel.Text = Resource.strSystemPassword;
                }
                else if (!torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                {
                    HDPasswordLabel.Visible = false;
                    HardDiskPasswordTextBox.Visible = false;
                    SubmitButton.Location = submitButtonMoveUp;
                    EnterPasswordLabel.Text = Resource.strEnterSystemPwd;
                    AdSysPasswordLabel.Text = Resource.strSystemPassword;
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from the enrolled count and starts the name lookup. If
        /// getUserEnrolled() returns 2, the list gets two rows named strPBAUser plus " 1" and " 2",
        /// the table style is attached, and FillUserArray later overwrites those rows with real
        /// account names. If it returns 0, the label switches to the no-users text and no lookup
        /// starts. The EndInvoke below blocks the UI thread until a pending lookup has finished.
        /// </summary>
        private void BindUserDataToGrid() {
            String txtUserName = null;
            // Waits for the lookup the last bind started, so it cannot fill the rebuilt list.
            if (this.aResult != null)
            {
                ((FillUserArrayDelegate)this.aResult.AsyncState).EndInvoke(this.aResult);
                this.aResult = null;
            }
            this.userDataGrid.TableStyles.Clear();
            this.userDataGrid.Refresh();
            this.userDataGrid.DataSource = null;
            // Three equal columns share the client width less 4 pixels; a 304-pixel grid gives 100
            // each, and integer division drops any remainder.
            int columnWidth = (userDataGrid.ClientSize.Width - 4)/3;
            this.userDataGrid.Enabled = true;
            userArrayList = new ArrayList();
            try
            {
                // getUserEnrolled is called again on each loop test and once more below.
                for (int count = 1; count <= this.prebootManager.getUserEnrolled(); count++)
                {
                    txtUserName = Resource.strPBAUser + " " + count.ToString();
                    this.userArrayList.Add(new UserInfo(txtUserName));
                }

                if (this.prebootManager.getUserEnrolled() == 0)
                {
                    UserGridLabel.Text = Resource.strUserGridLabel2;
                }
                else //Bind Data
                {
                    UserGridLabel.Text = Resource.strUserGridLabel3;
                    this.userDataGrid.DataSource = this.userArrayList;

                    DataGridTableStyle userTableStyle = new DataGridTableStyle();
                    // A DataGrid matches a table style to a list source by the list's type name,
                    // so this must stay "ArrayList" as long as userArrayList is one.
                    userTableStyle.MappingName = "ArrayList";
                    userTableStyle.RowHeadersVisible = false;
                    userTableStyle.ReadOnly = true;
                    userTableStyle.GridLineStyle = DataGridLineStyle.None;

                    DataGridLabelColumn globalCol = new DataGridLabelColumn();
                    // Column mapping names must match the UserInfo property names that the grid
                    // reads.
                    globalCol.MappingName = "UserName";
                    globalCol.HeaderText = Resource.strUserName;
                    globalCol.Width = columnWidth;
                    userTableStyle.GridColumnStyles.Add(globalCol);

                    globalCol = new DataGridLabelColumn();
                    globalCol.MappingName = "DomainName";
                    globalCol.HeaderText = Resource.strDomainName;
                    globalCol.Width = columnWidth;
                    userTableStyle.GridColumnStyles.Add(globalCol);

                    globalCol = new DataGridLabelColumn();
                    globalCol.MappingName = "AuthType";
                    globalCol.HeaderText = Resource.strAuthType;
                    globalCol.Width = columnWidth;
                    userTableStyle.GridColumnStyles.Add(globalCol);

                    // Cleared again so that only this style is attached after the bind.
                    this.userDataGrid.TableStyles.Clear();
                    this.userDataGrid.TableStyles.Add(userTableStyle);

                    FillUserArrayDelegate fillArrayDelegate = new FillUserArrayDelegate(this.FillUserArray);
                    // Runs FillUserArray asynchronously so the directory lookups do not block the
                    // page. The delegate is passed as the state, so the next bind can end the call.
                    this.aResult = fillArrayDelegate.BeginInvoke(null, fillArrayDelegate);
                }
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a pool thread. It first enumerates the local machine's accounts through the
        /// WinNT provider. When the user's domain name differs from the machine name, it then
        /// searches the directory for person user objects. Each name goes to ReplaceUserInfo
        /// together with its machine or domain name, and only enrolled ones are kept. Any exception
        /// is logged and ends the walk, while rows claimed before it stay filled.
        /// </summary>
        private void FillUserArray() {
            String txtDomainName = null;
            String localComputerName = null;
            String computerName = null;
            String entryUserName = null;

            DirectoryEntry computerDirectoryEntry;
            DirectorySearcher ds;
            SearchResultCollection entries;
            
            try
            {
                //Get user Domain and associate users
                txtDomainName = Environment.UserDomainName;

                //Retrieve list of local computer users
                localComputerName = Environment.MachineName;
                computerName = "WinNT://" + localComputerName + ",computer";
                computerDirectoryEntry = new DirectoryEntry(computerName);

                // A computer entry's children include groups and services as well as accounts, so
                // only entries whose schema class is User are passed on.
                foreach (DirectoryEntry child in computerDirectoryEntry.Children)
                {
                    if (child.SchemaClassName.ToString() == "User")
                    {
                        entryUserName = child.Properties["name"][0].ToString();
                        ReplaceUserInfo(entryUserName, localComputerName);
                    }
                    // Each child is disposed as soon as it is read, so the enumeration does not
                    // hold many open entries.
                    child.Dispose();
                }
                computerDirectoryEntry.Dispose();

                //List Of Domain Users
                if ( txtDomainName != localComputerName )
                {
                    computerName = "LDAP://DC=" + txtDomainName;
                    // The parameterless DirectoryEntry binds to the default naming context of the
                    // current domain, which the searcher then scans.
                    computerDirectoryEntry = new DirectoryEntry();
                    ds = new DirectorySearcher(computerDirectoryEntry, "(&(objectCategory=person)(objectClass=user))");
                    entries = ds.FindAll();
                    foreach (SearchResult entry in entries)
                    {
                        entryUserName = entry.Properties["name"][0].ToString();
                        ReplaceUserInfo(entryUserName, txtDomainName);
                    }
                    entries.Dispose();
                    ds.Dispose();
                    computerDirectoryEntry.Dispose();
                }
            }
            catch ( Exception e )
            {
                PrebootLog.GetLog ( ).WriteError ( e.StackTrace );
            }
        }

        /// <summary>
        /// Fills the first unclaimed placeholder with an enrolled account's names and the manager's
        /// auth type, then posts a redraw. Accounts the manager reports as not enrolled are
        /// ignored. Once every row is claimed, further enrolled accounts find no free row and are
        /// not shown. Rows that are never claimed keep their placeholder name and stay unclaimed,
        /// which the delete and update handlers check.
        /// </summary>
        private void ReplaceUserInfo ( string userName, string userDomain )
        {
            try
            {
                fillUserMutex.WaitOne ( );

                if (this.torritixManager.IsUserEnrolled(userName, userDomain))
                {
                    foreach (UserInfo userInfo in this.userArrayList)
                    {
                        if (!userInfo.isUserFound)
                        {
                            userInfo.UserName = userName;
                            userInfo.DomainName = userDomain;
                            userInfo.AuthType = this.prebootManager.getAuthType();
                            userInfo.isUserFound = true;
                            // The grid belongs to the UI thread: the redraw is posted there, and
                            // not waited on, while the lookup goes on.
                            this.userDataGrid.BeginInvoke(new MethodInvoker(this.userDataGrid.Refresh));
                            // Stopping here makes one account claim exactly one row.
                            break;
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                PrebootLog.GetLog ( ).WriteError ( e.StackTrace );
            }
            finally
            {
                fillUserMutex.ReleaseMutex ( );
            }
        }

        /// <summary>
        /// Turns a cell click into a whole-row selection. Other selections are cleared first, so at
        /// most one row is selected, and the context menu handler tests for that.
        /// </summary>
        private void userDataGrid_CurrentCellChanged(object sender, EventArgs e) {
            this.userDataGrid.ResetSelectedRows();
            this.userDataGrid.Select(this.userDataGrid.CurrentCell.RowNumber);
        }

        /// <summary>
        /// Verifies the entered passwords and, on success, locks the boxes and binds the grid. With
        /// a system password set, the first box goes to Authenticate; otherwise it is checked as
        /// the system password. The disk password is checked only when one is set, and a disabled
        /// box counts as verified. On failure only the wrong boxes are cleared. The first and
        /// second failures prompt a retry, and the third resets the counter and disables the whole
        /// control.
        /// </summary>
        private void SubmitButton_Click(object sender, EventArgs e) {
            #region Password Validation
            bool adminOrSystemPasswordVerified = false;
            bool hddPasswordVerified = false;

            if (torritixManager.isPasswordSet(PasswordType.SystemPassword))
            {
                adminOrSystemPasswordVerified = torritixManager.Authenticate(AdminPasswordTextBox.Text);
            }
            else
            {
                adminOrSystemPasswordVerified = torritixManager.VerifyPassword(AdminPasswordTextBox.Text, PasswordType.SystemPassword);
            }

            if (torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
            {
                hddPasswordVerified = torritixManager.VerifyPassword(HardDiskPasswordTextBox.Text, PasswordType.InternalDiskPassword);
            }
            else if (!torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
            {
                hddPasswordVerified = true;
            }
                
            if (!AdminPasswordTextBox.Enabled)
            {
                adminOrSystemPasswordVerified = true;
            }

            if (!HardDiskPasswordTextBox.Enabled)
            {
                hddPasswordVerified = true;
            }

            // A success resets countEnter, so later failures start from a fresh allowance.
            if (adminOrSystemPasswordVerified && hddPasswordVerified)
            {
                countEnter = 0;
                this.HardDiskPasswordTextBox.Enabled = false;
                this.AdminPasswordTextBox.Enabled = false;
                this.SubmitButton.Enabled = false;
                this.BindUserDataToGrid();
                this.userDataGrid.Enabled = true;
            }
            #endregion

            #region Error Messages
            else
            {
                if (!adminOrSystemPasswordVerified && hddPasswordVerified)
                {
                    this.AdminPasswordTextBox.Text = "";
                }
                else if (!hddPasswordVerified && adminOrSystemPasswordVerified)
                {
                    this.HardDiskPasswordTextBox.Text = "";
                }
                else if (!hddPasswordVerified && !adminOrSystemPasswordVerified)
                {
                    this.AdminPasswordTextBox.Text = "";
                    this.HardDiskPasswordTextBox.Text = "";
                }

                countEnter++;

                #region 2 TIMES
                // For example, countEnter goes to 1 and then 2, with a retry prompt each time; the
                // third failure makes it 3, which takes the lockout branch.
                if (countEnter < 3)
                {
                    MessageBox.Show(Resource.strReEnterPwd, Resource.strReEnterPasswordTitle);
                    // When both passwords are wrong, the admin box takes focus last and so ends up
                    // focused.
                    if (!hddPasswordVerified)
                    {
                        this.HardDiskPasswordTextBox.Focus();
                    }
                    if (!adminOrSystemPasswordVerified)
                    {
                        this.AdminPasswordTextBox.Focus();
                    }
                }
                #endregion

                #region 3rd TIME
                else
                {
                    countEnter = 0;
                    MessageBox.Show(Resource.strExceedPwdAttempts, Resource.TitleExceededAttempt);
                    // Disabling the control also disables all its child controls, so nothing more
                    // can be entered on this page until it is enabled again.
                    this.Enabled = false;
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Both password boxes share this handler, so typing in either one re-evaluates the button.
        /// Submit is enabled when the first box has text and, if a disk password is set, the disk
        /// box has text too. For example, admin text with an empty disk box leaves the button off
        /// while a disk password exists.
        /// </summary>
        private void AdminPasswordTextBox_TextChanged(object sender, EventArgs e) {
            if (this.AdminPasswordTextBox.Text != "")
            {

                if (this.torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                {
                    if (this.HardDiskPasswordTextBox.Text != "")
                    {
                        this.SubmitButton.Enabled = true;
                    }
                    else
                    {
                        this.SubmitButton.Enabled = false;
                    }
                }
                else if (!this.torritixManager.isPasswordSet(PasswordType.InternalDiskPassword))
                {
                    this.SubmitButton.Enabled = true;
                }
            }
            else
            {
                this.SubmitButton.Enabled = false;
            }
        }

        /// <summary>
        /// Update and delete are shown only when the current row is actually selected, which
        /// userDataGrid_CurrentCellChanged ensures after a click. Enroll is greyed out once the
        /// enrolled count has reached the allowed count.
        /// </summary>
        private void UserMngmtContextMenu_Popup(object sender, EventArgs e) {
            bool rowSelected = false;
            // CurrentRowIndex is -1 when the grid has no current row, so that case is checked
            // before IsSelected.
            if (userDataGrid.CurrentRowIndex != -1 && userDataGrid.IsSelected(this.userDataGrid.CurrentRowIndex)) {
                rowSelected = true;
            }

            if (!rowSelected)
            {
                this.UpdateEnrollMenuItem.Visible = false;
                this.DeleteUserMenuItem.Visible = false;
            }
            else
            {
                this.UpdateEnrollMenuItem.Visible = true;
                this.DeleteUserMenuItem.Visible = true;
            }

            if ( this.torritixManager.UsersEnrolled() == this.torritixManager.UsersAllowed() )
            {
                this.EnrollMenuItem.Enabled = false;
            }
            else
            {
                this.EnrollMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// Deletes the user in the current row after a Yes/No confirmation, then rebinds. For a
        /// fingerprint enrollment, the fingerprint record is removed first, and the manager's
        /// record only if that succeeded; a failed removal leaves both records in place. Rows not
        /// yet claimed by the lookup hold no real names and are not deleted.
        /// </summary>
        private void DeleteUserMenuItem_Click(object sender, EventArgs e) {
			// The grid is bound to userArrayList, so the current row index is also the list index.
			UserInfo userInfo = (UserInfo)userArrayList[this.userDataGrid.CurrentRowIndex];

            if ( userInfo.isUserFound )
            {
                 DialogResult alertResult = MessageBox.Show(this, Resource.strDeleteMesg1 + userInfo.DomainName + "\\" + userInfo.UserName + Resource.strDeleteMesg2 + "\n" + Resource.strDeleteMesg3, Resource.strDeleteTitle, MessageBoxButtons.YesNo);
                 if ( alertResult == DialogResult.No )
                     return;

                if (userInfo.AuthType == "Fingerprint")
                {
                    UpekManager upekManager = new UpekManager();

                    if (upekManager.DeleteUser(userInfo.UserName, userInfo.DomainName))
                        this.torritixManager.DeleteUser(userInfo.UserName, userInfo.DomainName);
                }
                else
                {
                    this.torritixManager.DeleteUser(userInfo.UserName, userInfo.DomainName);
                }
                this.BindUserDataToGrid();
            }
            else
            {
                MessageBox.Show("TEMP: Cannot Delete an unknown user. Fix this when user hash is available from BIOS.", Resource.strPBM);
            }
        }

        /// <summary>
        /// Opens the wizard modally and rebinds after it closes, whatever the outcome, so a new
        /// enrollment shows up in the grid.
        /// </summary>
        private void EnrollMenuItem_Click(object sender, EventArgs e) {
			PrebootWizardForm preBootMngtForm = new PrebootWizardForm("preboot", this.torritixManager);
			preBootMngtForm.ShowDialog();
            this.BindUserDataToGrid();
        }

        /// <summary>
        /// Re-enrolls the user in the current row through the wizard, preloaded with that user's
        /// names, then rebinds. When the manager's auth type is smartcard, a card must be presented
        /// first; if the card check fails, the method returns without rebinding.
        /// </summary>
        private void UpdateEnrollMenuItem_Click(object sender, EventArgs e) {
			UserInfo userInfo = (UserInfo)userArrayList[this.userDataGrid.CurrentRowIndex];

            if ( userInfo.isUserFound )
            {
                if (this.prebootManager.getAuthType() == Resource.strSmartcard)
                {
                    cardManager = new CardManager();
                    if (!cardManager.CheckAndPromptForCard())
                        return;
                }

                PrebootWizardForm preBootMngtForm = new PrebootWizardForm("preboot", this.torritixManager, userInfo.UserName, userInfo.DomainName);
                preBootMngtForm.ShowDialog();
                this.BindUserDataToGrid();
            }
            else
            {
                MessageBox.Show("TEMP: Cannot Update an unknown user. Fix this when user hash is available from BIOS.", Resource.strPBM);
            }
        }
	}
}
