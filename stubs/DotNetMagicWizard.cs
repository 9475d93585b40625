// Stand-in for the wizard control library (Crownwood.DotNetMagic.Controls): a wizard with a header
// showing the selected page's Title and SubTitle, the selected page below it, and a trailer with
// Back, Next and Cancel buttons, or Close on the last page of the Install profile.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
	public enum Status { Default, Yes, No }

	public enum Profiles { Install, Controller }

	public class WizardPage : Panel
	{
		private string title = "";
		private string subTitle = "";

		public WizardPage()
		{
			Dock = DockStyle.Fill;
		}

		public string Title
		{
			get { return title; }
			set { title = value; Changed(); }
		}

		public string SubTitle
		{
			get { return subTitle; }
			set { subTitle = value; Changed(); }
		}

		/// <summary>
		/// FullPage is stored but never read, so the header shows above every page. In the library,
		/// a full page covers the header area as well.
		/// </summary>
		public bool FullPage { get; set; }
		public bool Selected { get; set; }
		public Color InactiveBackColor { get; set; }
		public Color InactiveTextBackColor { get; set; }
		public Color InactiveTextColor { get; set; }
		public Color SelectBackColor { get; set; }
		public Color SelectTextBackColor { get; set; }
		public Color SelectTextColor { get; set; }

		private void Changed()
		{
			WizardControl wc = Parent as WizardControl;
			if (wc != null)
				wc.ShowPage();
		}
	}

	public class WizardPageCollection : CollectionBase
	{
		private readonly WizardControl owner;

		internal WizardPageCollection(WizardControl owner)
		{
			this.owner = owner;
		}

		public WizardPage this[int index]
		{
			get { return (WizardPage)List[index]; }
		}

		public void AddRange(WizardPage[] pages)
		{
			foreach (WizardPage page in pages)
				List.Add(page);
		}

		public void Insert(int index, WizardPage page) { List.Insert(index, page); }
		public void Remove(WizardPage page) { List.Remove(page); }
		public bool Contains(WizardPage page) { return List.Contains(page); }
		public int IndexOf(WizardPage page) { return List.IndexOf(page); }

		protected override void OnInsertComplete(int index, object value) { owner.PagesChanged(); }
		protected override void OnRemoveComplete(int index, object value) { owner.PagesChanged(); }
	}

	public class WizardControl : UserControl
	{
		public delegate void WizardPageHandler(WizardPage wp, WizardControl wc);

		public event WizardPageHandler WizardPageEnter;
		public event CancelEventHandler NextClick;
		public event EventHandler CancelClick;

		private readonly Panel header = new Panel();
		private readonly Panel trailer = new Panel();
		private readonly Label title = new Label();
		private readonly Label subTitle = new Label();
		private readonly Button back = new Button();
		private readonly Button next = new Button();
		private readonly Button cancel = new Button();
		private readonly Button close = new Button();
		private readonly WizardPageCollection pages;
		private WizardPage shown;
		private int selected;
		private Status enableNext;
		private Status enableBack;
		private Profiles profile;

		public WizardControl()
		{
			pages = new WizardPageCollection(this);
			header.Size = new Size(400, 64);
			title.Font = new Font(Font, FontStyle.Bold);
			title.SetBounds(12, 10, 376, 18);
			subTitle.SetBounds(28, 30, 360, 30);
			title.Anchor = subTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			header.Controls.AddRange(new Control[] { title, subTitle, new Label { BorderStyle = BorderStyle.Fixed3D, Height = 2, Dock = DockStyle.Bottom } });

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6, 10, 6, 0), BackColor = Color.Transparent };
			back.Text = "< &Back";
			next.Text = "&Next >";
			cancel.Text = "Cancel";
			close.Text = "&Close";
			foreach (Button b in new Button[] { close, cancel, next, back })
			{
				b.AutoSize = true;
				b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				b.MinimumSize = new Size(75, 23);
				buttons.Controls.Add(b);
			}
			cancel.Margin = new Padding(12, 3, 3, 3);
			back.Click += delegate { if (selected > 0) SelectedIndex = selected - 1; };
			next.Click += new EventHandler(OnNext);
			cancel.Click += delegate { if (CancelClick != null) CancelClick(this, EventArgs.Empty); };
			trailer.Controls.AddRange(new Control[] { buttons, new Label { BorderStyle = BorderStyle.Fixed3D, Height = 2, Dock = DockStyle.Top } });
			Controls.AddRange(new Control[] { header, trailer });
		}

		public Panel HeaderPanel { get { return header; } }
		public Panel TrailerPanel { get { return trailer; } }
		public Button NextButton { get { return next; } }
		public Button CancelButton { get { return cancel; } }
		public Button CloseButton { get { return close; } }
		public WizardPageCollection WizardPages { get { return pages; } }

		public Profiles Profile
		{
			get { return profile; }
			set { profile = value; ShowPage(); }
		}

		public Status EnableNextButton
		{
			get { return enableNext; }
			set { enableNext = value; ShowPage(); }
		}

		public Status EnableBackButton
		{
			get { return enableBack; }
			set { enableBack = value; ShowPage(); }
		}

		/// <summary>
		/// Setting it, even to the same value, shows that page and enters it. An index outside the
		/// list is kept until the next change (Next steps on from it).
		/// </summary>
		public int SelectedIndex
		{
			get { return selected; }
			set
			{
				selected = value;
				if (value < 0 || value >= pages.Count)
					return;
				ShowPage();
				if (WizardPageEnter != null)
					WizardPageEnter(pages[value], this);
			}
		}

		/// <summary>
		/// The page selected when the wizard first shows is entered once the wizard is up.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			BeginInvoke(new MethodInvoker(delegate { if (Visible) SelectedIndex = selected; }));
		}

		private void OnNext(object sender, EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			if (NextClick != null)
				NextClick(this, args);
			if (!args.Cancel && selected + 1 < pages.Count)
				SelectedIndex = selected + 1;
		}

		/// <summary>
		/// The page on show stays selected when pages are inserted or removed around it.
		/// </summary>
		internal void PagesChanged()
		{
			selected = pages.Contains(shown) ? pages.IndexOf(shown) : Math.Max(0, Math.Min(selected, pages.Count - 1));
			ShowPage();
		}

		internal void ShowPage()
		{
			WizardPage page = selected >= 0 && selected < pages.Count ? pages[selected] : shown;
			if (page != shown)
			{
				if (shown != null)
				{
					shown.Selected = false;
					Controls.Remove(shown);
				}
				shown = page;
				if (page != null)
				{
					page.Selected = true;
					Controls.Add(page);
					page.BringToFront();
				}
			}
			title.Text = shown == null ? "" : shown.Title;
			subTitle.Text = shown == null ? "" : shown.SubTitle;

			bool done = profile == Profiles.Install && selected == pages.Count - 1;
			back.Visible = next.Visible = cancel.Visible = !done;
			close.Visible = done;
			back.Enabled = enableBack == Status.Yes || (enableBack == Status.Default && selected > 0);
			next.Enabled = enableNext == Status.Yes || (enableNext == Status.Default && selected < pages.Count - 1);
		}
	}
}
