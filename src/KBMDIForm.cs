/*
 * Lets the user pick an MDI child from a thumbnail overlay. Holding Ctrl and turning the mouse
 * wheel over the MDI client area first builds a panel with one snapshot per child and a caption
 * label, then moves the highlighted thumbnail on each later wheel step. Releasing the modifier
 * raises KeyUp, which activates the chosen child and removes the overlay. The handlers share
 * intFocusedPicID, and they rely on thumbnail order matching MdiChildren order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace KBAdvancedCtrlTab
{
    public partial class KBMDIForm : Form
    {
        #region Event-handlers
        private void MdiClient_MouseWheel(object sender, MouseEventArgs e)
        {
            if ((MdiChildren.Length > 0) && (ModifierKeys == Keys.Control))
            {
                // The overlay is built only while the panel is not on the form; otherwise the
                // wheel step moves the selection.
                if (!this.Contains(pnlAdvancedCtrlTab))
                {
                    // The last overlay's thumbnails and their snapshots are released before the
                    // new ones are made.
                    for (int i = pnlAdvancedCtrlTab.Controls.Count - 1; i >= 0; i--)
                    {
                        (pnlAdvancedCtrlTab.Controls[i] as PictureBox).Image.Dispose();
                        pnlAdvancedCtrlTab.Controls[i].Dispose();
                    }
                    pnlAdvancedCtrlTab.Controls.Clear();
                    // Centres the panel on the form's outer size; for example, a width of 856 and
                    // a panel width of 330 give x = 428 - 165 = 263.
                    pnlAdvancedCtrlTab.Location = new Point((this.Width/2) - pnlAdvancedCtrlTab.Width/2,
                                                            (this.Height/2) - pnlAdvancedCtrlTab.Height/2);
                    // The caption sits 50 pixels above the panel, which matches the label height
                    // set in InitializeAdvancedCtrlTab.
                    lblSelectedChildCaption.Location = new Point(pnlAdvancedCtrlTab.Location.X,
                                                                 pnlAdvancedCtrlTab.Location.Y - 50);

                    pnlAdvancedCtrlTab.BorderStyle = BorderStyle.Fixed3D;
                    pnlAdvancedCtrlTab.AutoScroll = true;

                    int picCol = 0;
                    int picRow = 0;
                    PictureBox pic;
                    foreach (Form frm in MdiChildren)
                    {
                        // After intPreviewPicCountInRow thumbnails the layout wraps to a new row.
                        if (picCol == intPreviewPicCountInRow)
                        {
                            picCol = 0;
                            picRow++;
                        }
                        pic = new PictureBox();
                        // Thumbnails are spaced by their size plus a 5-pixel horizontal or
                        // 10-pixel vertical gap; with 95x72 pictures the second one goes at (120,
                        // 20), and the fourth, with three per row, goes at (20, 102).
                        pic.Location = new Point(20 + (picCol)*(sizeAdvCtrlTabPic.Width + 5),
                                                 20 + (picRow)*(sizeAdvCtrlTabPic.Height + 10));
                        pic.Size = sizeAdvCtrlTabPic;
                        pnlAdvancedCtrlTab.Controls.Add(pic);
                        pic.Image = SaveBitmap(frm);
                        pic.SizeMode = PictureBoxSizeMode.Zoom;
                        picCol++;
                        if (frm.ContainsFocus)
                        {
                            pic.BorderStyle = BorderStyle.Fixed3D;
                            // Count - 1 right after Add is this thumbnail's index, so it matches
                            // the child's index in MdiChildren.
                            intFocusedPicID = pnlAdvancedCtrlTab.Controls.Count - 1;
                            lblSelectedChildCaption.Text = frm.Text;
                        }
                    }
                    // When no child holds focus, the first thumbnail becomes the selection so
                    // KeyUp always has a valid index, and its title stands in the caption.
                    if (intFocusedPicID == -1)
                    {
                        intFocusedPicID = 0;
                        (pnlAdvancedCtrlTab.Controls[0] as PictureBox).BorderStyle = BorderStyle.Fixed3D;
                        lblSelectedChildCaption.Text = MdiChildren[0].Text;
                    }
                    this.Controls.Add(pnlAdvancedCtrlTab);
                    this.Controls.Add(lblSelectedChildCaption);
                }
                else
                {
                    (pnlAdvancedCtrlTab.Controls[intFocusedPicID] as PictureBox).BorderStyle = BorderStyle.None;

                    // A positive delta moves forward and a negative one moves back, each wrapping
                    // around; with four thumbnails, moving past index 3 returns to 0. A zero delta
                    // only re-marks the current thumbnail.
                    if (e.Delta > 0)
                    {
                        intFocusedPicID++;
                        if (intFocusedPicID == pnlAdvancedCtrlTab.Controls.Count)
                        {
                            intFocusedPicID = 0;
                        }
                    }
                    else if (e.Delta < 0)
                    {
                        intFocusedPicID--;
                        if (intFocusedPicID == -1)
                        {
                            intFocusedPicID = pnlAdvancedCtrlTab.Controls.Count - 1;
                        }
                    }
                    (pnlAdvancedCtrlTab.Controls[intFocusedPicID] as PictureBox).BorderStyle = BorderStyle.Fixed3D;
                    // This indexes MdiChildren by thumbnail index, which holds only because the
                    // thumbnails were added in MdiChildren order.
                    lblSelectedChildCaption.Text = MdiChildren[intFocusedPicID].Text;
                }
            }
        }

        private void KBMDIForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key released while Ctrl is no longer the sole modifier ends the selection.
            if (ModifierKeys != Keys.Control)
            {
                // A value of -1 means no overlay is open, so there is nothing to activate.
                if (intFocusedPicID == -1)
                {
                    return;
                }
                // A minimized child is restored first so that activating it brings it into view.
                if (MdiChildren[intFocusedPicID].WindowState == FormWindowState.Minimized)
                {
                    MdiChildren[intFocusedPicID].WindowState = FormWindowState.Normal;
                }
                MdiChildren[intFocusedPicID].Activate();
                this.Controls.Remove(pnlAdvancedCtrlTab);
                this.Controls.Remove(lblSelectedChildCaption);
                // Resetting to -1 matters because the next overlay build tests for -1 to decide
                // whether to fall back to the first thumbnail.
                intFocusedPicID = -1;
            }
        }
        #endregion
    }


    partial class KBMDIForm
    {
        /// <summary>
        /// Index of the highlighted thumbnail and of its child in MdiChildren; -1 means no overlay
        /// is active.
        /// </summary>
        private int intFocusedPicID = -1;

        private Size sizeAdvCtrlTabPanel = new Size(330, 240);
        private Size sizeAdvCtrlTabPic = new Size(95, 72);
        private int intPreviewPicCountInRow = 3;
        private Panel pnlAdvancedCtrlTab = new Panel();
        private Label lblSelectedChildCaption = new Label();

        /// <summary>
        /// InitializeComponent must run first, because setting IsMdiContainer there creates the
        /// MdiClient that the loop looks for. The wheel handler is attached only to the first
        /// MdiClient found.
        /// </summary>
        public KBMDIForm()
        {
            InitializeComponent();
            foreach (Control ctrl in Controls)
            {
                if (ctrl is MdiClient)
                {
                    ctrl.MouseWheel += new MouseEventHandler(MdiClient_MouseWheel);

                    break;
                }
            }
            this.InitializeAdvancedCtrlTab(true);
        }

        private void InitializeAdvancedCtrlTab(bool enabled)
        {
            if (enabled)
            {
                lblSelectedChildCaption.Font = new Font(FontFamily.GenericSansSerif, 30);
                lblSelectedChildCaption.AutoSize = false;
                lblSelectedChildCaption.TextAlign = ContentAlignment.MiddleCenter;

                // Only the listed primary-monitor widths change the layout; any other width keeps
                // the field defaults of a 330x240 panel and three thumbnails per row.
                switch (SystemInformation.PrimaryMonitorSize.Width)
                {
                    case 800:
                        sizeAdvCtrlTabPanel = new Size(330, 240);
                        intPreviewPicCountInRow = 3;
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        break;
                    case 1024:
                        sizeAdvCtrlTabPanel = new Size(330, 240);
                        intPreviewPicCountInRow = 3;
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        break;
                    case 1280:
                        sizeAdvCtrlTabPanel = new Size(430, 300);
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        intPreviewPicCountInRow = 3;
                        break;
                    case 1440:
                        sizeAdvCtrlTabPanel = new Size(430, 300);
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        intPreviewPicCountInRow = 4;
                        break;
                    case 1600:
                        sizeAdvCtrlTabPanel = new Size(430, 300);
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        intPreviewPicCountInRow = 4;
                        break;
                    case 1680:
                        sizeAdvCtrlTabPanel = new Size(430, 300);
                        sizeAdvCtrlTabPic = new Size(95, 72);
                        intPreviewPicCountInRow = 4;
                        break;
                }
                pnlAdvancedCtrlTab.Size = sizeAdvCtrlTabPanel;
                // The caption is as wide as the panel and 50 pixels high, which fits the 50-pixel
                // offset used when the overlay is placed.
                lblSelectedChildCaption.Size = new Size(sizeAdvCtrlTabPanel.Width, 50);
                lblSelectedChildCaption.BackColor = SystemColors.ControlDark;
            }
        }

        /// <summary>
        /// Renders the control at its full size into a new bitmap that the caller then owns; the
        /// thumbnails' bitmaps are disposed when the next overlay is built.
        /// </summary>
        private Bitmap SaveBitmap(Control cont)
        {
            Bitmap resultBmp = new Bitmap(cont.Width, cont.Height);
            cont.DrawToBitmap(resultBmp, new Rectangle(0, 0, cont.Width, cont.Height));

            return resultBmp;
        }

        /// <summary>
        /// KeyPreview lets the form receive KeyUp even while focus is inside a child form.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // KBMDIForm
            // 
            this.ClientSize = new System.Drawing.Size(856, 476);
            this.IsMdiContainer = true;
            this.KeyPreview = true;
            this.Name = "KBMDIForm";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KBMDIForm_KeyUp);
            this.ResumeLayout(false);

        }
    }
}
