// Stand-in for the maker's Jam.Forms.Wizard library: a wizard control (header with the page's
// title and description, the page area, Back, Next and Cancel), written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jam.Forms.Wizard
{
    /// <summary>
    /// One page of a Wizard; Text is its title in the header.
    /// </summary>
    public class WizardPage : Panel
    {
        private string m_HeaderDescription;

        public event EventHandler ShowFromNext;

        public event EventHandler ShowFromBack;

        public bool IsFinishPage { get; set; }

        public string HeaderDescription
        {
            get { return m_HeaderDescription; }
            set
            {
                m_HeaderDescription = value;
                Wizard wizard = Parent as Wizard;
                if (wizard != null)
                    wizard.UpdateHeader();
            }
        }

        internal void RaiseShowFromNext()
        {
            if (ShowFromNext != null)
                ShowFromNext(this, EventArgs.Empty);
        }

        internal void RaiseShowFromBack()
        {
            if (ShowFromBack != null)
                ShowFromBack(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shows one of its Pages at a time, in their order. A page change enables the buttons (Back
    /// only past the first page) before the page's ShowFromNext/ShowFromBack handlers run.
    /// </summary>
    public class Wizard : Control
    {
        private const int cHeaderHeight = 64;
        private const int cButtonBarHeight = 48;
        private readonly Panel m_Header = new Panel();
        private readonly Label m_Title = new Label();
        private readonly Label m_Description = new Label();
        private readonly Button m_Back = new Button();
        private readonly Button m_Next = new Button();
        private readonly Button m_Cancel = new Button();
        private WizardPage m_Current;

        public event CancelEventHandler CloseFromCancel;

        public List<WizardPage> Pages { get; } = new List<WizardPage>();

        public bool NextEnabled { get { return m_Next.Enabled; } set { m_Next.Enabled = value; } }

        public bool BackEnabled { get { return m_Back.Enabled; } set { m_Back.Enabled = value; } }

        public bool CancelEnabled { get { return m_Cancel.Enabled; } set { m_Cancel.Enabled = value; } }

        public Wizard()
        {
            Dock = DockStyle.Fill;
            m_Header.BackColor = Color.White;
            m_Title.Font = new Font(Font, FontStyle.Bold);
            m_Title.SetBounds(12, 10, 500, 20);
            m_Description.SetBounds(24, 34, 500, 20);
            m_Header.Controls.Add(m_Title);
            m_Header.Controls.Add(m_Description);
            m_Back.Text = "< Back";
            m_Cancel.Text = "Cancel";
            m_Back.Click += delegate { Back(); };
            m_Next.Click += delegate { Next(); };
            m_Cancel.Click += delegate { Cancel(); };
            Controls.AddRange(new Control[] { m_Header, m_Back, m_Next, m_Cancel });
        }

        /// <summary>
        /// Shows pPage and raises its ShowFromNext.
        /// </summary>
        public void NextTo(WizardPage pPage)
        {
            ShowPage(pPage);
            pPage.RaiseShowFromNext();
        }

        private void Next()
        {
            if (m_Current.IsFinishPage)
            {
                FindForm().Close();
                return;
            }
            NextTo(Pages[Pages.IndexOf(m_Current) + 1]);
        }

        private void Back()
        {
            WizardPage page = Pages[Pages.IndexOf(m_Current) - 1];
            ShowPage(page);
            page.RaiseShowFromBack();
        }

        private void Cancel()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (CloseFromCancel != null)
                CloseFromCancel(this, e);
            if (!e.Cancel)
                FindForm().Close();
        }

        private void ShowPage(WizardPage pPage)
        {
            m_Current = pPage;
            if (pPage.Parent != this)
                Controls.Add(pPage);
            foreach (WizardPage page in Pages)
                page.Visible = page == pPage;
            m_Back.Enabled = Pages.IndexOf(pPage) > 0;
            m_Next.Enabled = true;
            m_Cancel.Enabled = true;
            m_Next.Text = pPage.IsFinishPage ? "Finish" : "Next >";
            UpdateHeader();
            PerformLayout();
        }

        internal void UpdateHeader()
        {
            if (m_Current == null)
                return;
            m_Title.Text = m_Current.Text;
            m_Description.Text = m_Current.HeaderDescription;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (m_Current == null && Pages.Count > 0)
                ShowPage(Pages[0]);
            base.OnLayout(levent);
            m_Header.SetBounds(0, 0, Width, cHeaderHeight);
            int y = Height - cButtonBarHeight + 12;
            m_Cancel.SetBounds(Width - 87, y, 75, 23);
            m_Next.SetBounds(Width - 177, y, 75, 23);
            m_Back.SetBounds(Width - 255, y, 75, 23);
            if (m_Current != null)
                m_Current.SetBounds(0, cHeaderHeight, Width, Height - cHeaderHeight - cButtonBarHeight);
        }
    }
}
