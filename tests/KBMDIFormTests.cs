/*
 * Tests KBMDIForm through real X input sent with xdotool, reading the results from the form's
 * controls. Most tests go through Run, which builds the form and children and waits until Child 4
 * is active and focused. It then parks the pointer, runs the test body, and afterwards releases
 * Ctrl and closes the form. The overlay Panel, caption Label and MdiClient are found among the
 * form's direct controls. WaitFor pumps messages while polling, so the queued X events are handled
 * on the test thread. In xdotool, clicks of buttons 4 and 5 are wheel-up and wheel-down turns.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace KBAdvancedCtrlTab.Tests
{
    // Drives the real window with real X input; the README's test command runs it under Xvfb
    // on a 1280x1024 screen.
    public class KBMDIFormTests
    {
        /// <summary>
        /// Blocks until xdotool exits, which means the input has been sent, not that the form has
        /// handled it; callers then use WaitFor for that.
        /// </summary>
        private static void Xdotool(string args)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
            {
                xdotool.WaitForExit();
            }
        }

        /// <summary>
        /// The test thread is also the UI thread, so without DoEvents the events xdotool produced
        /// would never be dispatched; the loop fails the test after 10 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static MdiClient MdiArea(Form form) => form.Controls.OfType<MdiClient>().Single();
        /// <summary>
        /// Overlay and Caption give null when that control is absent, which the tests read as the
        /// overlay being closed.
        /// </summary>
        private static Panel Overlay(Form form) => form.Controls.OfType<Panel>().SingleOrDefault();
        private static Label Caption(Form form) => form.Controls.OfType<Label>().SingleOrDefault();

        /// <summary>
        /// Asserts exactly one thumbnail has the Fixed3D border and returns its index in the
        /// overlay's control order, which the tests match to MDI child order.
        /// </summary>
        private static int SelectedThumbnail(Form form)
        {
            PictureBox[] pics = Overlay(form).Controls.OfType<PictureBox>().ToArray();
            Assert.Single(pics, pic => pic.BorderStyle == BorderStyle.Fixed3D);
            return Array.FindIndex(pics, pic => pic.BorderStyle == BorderStyle.Fixed3D);
        }

        // Opens the main window with four children as Program does, puts the pointer over an empty
        // corner of the MDI area, outside the spot where the overlay opens, and runs the test there.
        private static void Run(Action<KBMDIForm> test)
        {
            KBMDIForm form = new KBMDIForm();
            for (int i = 1; i <= 4; i++)
            {
                new Form { MdiParent = form, Text = "Child " + i }.Show();
            }
            form.Show();
            try
            {
                WaitFor(() => form.ActiveMdiChild == form.MdiChildren[3] && form.ActiveMdiChild.ContainsFocus);
                MdiClient client = MdiArea(form);
                // A point 20 pixels inside the bottom-right of the MDI area, converted to screen
                // coordinates because xdotool moves the pointer in screen pixels.
                Point corner = client.PointToScreen(new Point(client.ClientSize.Width - 20, client.ClientSize.Height - 20));
                Xdotool("mousemove " + corner.X + " " + corner.Y);
                test(form);
            }
            finally
            {
                // Releases Ctrl even when the test body threw, so a held key cannot carry over
                // into the next test.
                Xdotool("keyup ctrl");
                form.Close();
            }
        }

        [Fact]
        public void StartShowsTheMainWindowWithFourChildrenTheLastActive()
        {
            // Main blocks inside Application.Run, so this timer inspects the form from within that
            // loop and closes it, which lets Main return.
            string shown = null;
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<KBMDIForm>().FirstOrDefault();
                // Closes once a child is active, or after 100 ticks of 100 ms with none, so the
                // run still ends and the assertion fails with an empty active-child title.
                if (form != null && (form.ActiveMdiChild != null || ++ticks == 100))
                {
                    timer.Stop();
                    shown = form.ClientSize + " " + string.Join(",", form.MdiChildren.Select(child => child.Text))
                            + " " + form.ActiveMdiChild?.Text;
                    form.Close();
                }
            };
            typeof(KBMDIForm).Assembly.EntryPoint.Invoke(null, null);

            Assert.Equal("{Width=856, Height=476} Child 1,Child 2,Child 3,Child 4 Child 4", shown);
        }

        [Fact]
        public void CtrlWheelOpensTheOverlaySizedByTheScreenOnTheActiveChild()
        {
            Run(form =>
            {
                // Puts the focus on a control nested inside Child 4; the overlay must still select
                // Child 4, the child containing the focus.
                TextBox box = new TextBox();
                form.MdiChildren[3].Controls.Add(box);
                box.Focus();
                WaitFor(() => box.Focused);
                Xdotool("keydown ctrl click 4");
                WaitFor(() => Overlay(form) != null);

                Panel panel = Overlay(form);
                Label caption = Caption(form);
                PictureBox[] pics = panel.Controls.OfType<PictureBox>().ToArray();
                Assert.Equal(4, pics.Length);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(new Size(95, 72), pics[i].Size);
                    Assert.Equal(form.MdiChildren[i].Size, pics[i].Image.Size);
                }
                // The fourth thumbnail starting the second row at x 20 follows from three
                // thumbnails a row.
                Assert.Equal(new Point(20, 102), pics[3].Location);
                // A 1280-wide screen gives a 430x300 panel with three thumbnails a line.
                Assert.Equal(new Size(430, 300), panel.Size);
                // The panel is centred on the form: 215 and 150 are half of 430 and 300.
                Assert.Equal(new Point(form.Width / 2 - 215, form.Height / 2 - 150), panel.Location);
                // The caption is a 50-pixel strip of the panel's width placed directly above it.
                Assert.Equal(new Rectangle(panel.Left, panel.Top - 50, 430, 50), caption.Bounds);
                Assert.Equal(3, SelectedThumbnail(form));
                Assert.Equal("Child 4", caption.Text);

                // With the focus on the MDI area no child holds it: the first child is selected.
                Xdotool("keyup ctrl");
                WaitFor(() => Overlay(form) == null);
                MdiArea(form).Focus();
                WaitFor(() => MdiArea(form).Focused);
                Xdotool("keydown ctrl click 4");
                WaitFor(() => Overlay(form) != null);
                Assert.Equal(0, SelectedThumbnail(form));
                Assert.Equal("Child 1", Caption(form).Text);
            });
        }

        [Fact]
        public void FurtherWheelTurnsMoveTheSelectionAndWrapAtBothEnds()
        {
            Run(form =>
            {
                Xdotool("keydown ctrl click 4");
                WaitFor(() => Overlay(form) != null);

                // From Child 4 at index 3, wheel-up wraps to index 0; the two wheel-down turns
                // then wrap back to 3 and step to 2.
                Xdotool("click 4");
                WaitFor(() => Caption(form).Text == "Child 1");
                Assert.Equal(0, SelectedThumbnail(form));

                Xdotool("click 5");
                WaitFor(() => Caption(form).Text == "Child 4");
                Assert.Equal(3, SelectedThumbnail(form));

                Xdotool("click 5");
                WaitFor(() => Caption(form).Text == "Child 3");
                Assert.Equal(2, SelectedThumbnail(form));
            });
        }

        [Fact]
        public void ReleasingCtrlSwitchesToTheSelectedChildRestoringItIfMinimized()
        {
            Run(form =>
            {
                Form first = form.MdiChildren[0];
                // Minimizing the first child before selecting it lets the test check that
                // switching restores it to Normal.
                first.WindowState = FormWindowState.Minimized;
                Xdotool("keydown ctrl click 4");
                WaitFor(() => Overlay(form) != null);
                Xdotool("click 4");
                WaitFor(() => Caption(form).Text == "Child 1");

                Xdotool("keyup ctrl");
                WaitFor(() => Overlay(form) == null);
                Assert.Null(Caption(form));
                Assert.Same(first, form.ActiveMdiChild);
                Assert.Equal(FormWindowState.Normal, first.WindowState);

                Xdotool("keydown ctrl click 4");
                WaitFor(() => Overlay(form) != null);
                // Reopening shows exactly four thumbnails again, and Child 1 is now selected
                // because it became the active child.
                Assert.Equal(4, Overlay(form).Controls.Count);
                Assert.Equal("Child 1", Caption(form).Text);
            });
        }

        [Fact]
        public void WheelWithoutCtrlKeyUpWithoutOverlayAndCtrlWheelWithoutChildrenChangeNothing()
        {
            Run(form =>
            {
                // These counters prove each event reached the form, so a missing overlay is not
                // just input still waiting in the queue.
                int wheels = 0;
                int keyUps = 0;
                MdiArea(form).MouseWheel += (sender, e) => wheels++;
                form.KeyUp += (sender, e) => keyUps++;
                Form active = form.ActiveMdiChild;

                Xdotool("click 4");
                WaitFor(() => wheels == 1);
                Assert.Null(Overlay(form));

                // Presses and releases Ctrl with no overlay open; the active child must stay the
                // same.
                Xdotool("key ctrl");
                WaitFor(() => keyUps == 1);
                Assert.Same(active, form.ActiveMdiChild);
                Assert.Null(Overlay(form));

                // Leaves the form with no MDI children for the last check.
                foreach (Form child in form.MdiChildren)
                {
                    child.Close();
                }
                // Mono hands the wheel to the window with the focus, which the closed children held.
                MdiArea(form).Focus();
                Xdotool("keydown ctrl click 4");
                // The second wheel count confirms that the MDI area received the Ctrl+wheel turn
                // even though no overlay opened.
                WaitFor(() => wheels == 2);
                Assert.Null(Overlay(form));
            });
        }
    }
}
