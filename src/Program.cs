/*
 * Starts the application by building a KBMDIForm main window, giving it four shown MDI children
 * titled Child 1 to Child 4, and running the message loop on it.
 */
using System;
using System.Windows.Forms;

namespace KBAdvancedCtrlTab
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            KBMDIForm mainForm = new KBMDIForm();
            for (int i = 1; i <= 4; i++)
            {
                Form child = new Form();
                child.MdiParent = mainForm;
                child.Text = "Child " + i;
                child.Show();
            }
            Application.Run(mainForm);
        }
    }
}
