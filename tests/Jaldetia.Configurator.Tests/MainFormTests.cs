/*
 * Drives the real main window under Xvfb against roots made by the shared SQL Server fixture and
 * checks what its labels and buttons show. WithShownForm runs the form's message loop on a
 * separate STA thread and waits for the Shown event before handing the form to a check. The check
 * runs on the test thread, so every control read or write goes through form.Invoke onto the UI
 * thread. The form is closed through Invoke once the check finishes, whether or not it failed.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.Forms;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The real main window with its controller, shown under Xvfb.
    /// </summary>
    public class MainFormTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// xUnit creates one fixture per test class and passes that same instance to every test in
        /// it, so roots and databases come from one server.
        /// </summary>
        private readonly SqlServerFixture _sql;

        public MainFormTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Controls.Find with true searches nested containers too; the first match is taken, and a
        /// missing name throws IndexOutOfRangeException.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Runs the window on its own STA thread with the given root, hands it to check once shown,
        /// and closes it afterwards.
        /// </summary>
        private static void WithShownForm(string root, Action<MainForm> check)
        {
            // Assigned on the UI thread but read on the test thread; the Shown wait orders the
            // two.
            MainForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                form.JaldetiaRoot = root;
                // Shown fires after the first display, so the check starts only once the window is
                // on screen and its startup load for the root has run.
                form.Shown += delegate { shown.Set(); };
                Application.Run(form);
            });
            // WinForms needs a single-threaded apartment, and this must be set before Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // If the window is not shown within 60 seconds, the test fails here before the check
            // runs.
            Assert.True(shown.WaitOne(TimeSpan.FromSeconds(60)));
            try
            {
                check(form);
            }
            finally
            {
                // Close must run on the UI thread; it ends Application.Run so the thread can exit,
                // and Join waits at most 30 seconds.
                form.Invoke(new Action(form.Close));
                ui.Join(TimeSpan.FromSeconds(30));
            }
        }

        [Fact]
        public void ChoosingAValidRootShowsItsVersionsAndKeyAndEnablesItsButtons()
        {
            // Two roots with different keys, so the labels can only show the second key if the
            // change of root is applied.
            string first = _sql.CreateRoot("11111111-8b86-d011-b42d-00cf4fc964ff");
            string chosen = _sql.CreateRoot("22222222-8b86-d011-b42d-00cf4fc964ff");
            WithShownForm(first, form =>
            {
                // Startup with the first root already shows its key.
                Assert.Equal("11111111-8b86-d011-b42d-00cf4fc964ff", (string)form.Invoke(new Func<string>(() => Find<Label>(form, "labelLicenseKey").Text)));

                form.Invoke(new Action(() =>
                {
                    // Sets the path box, then reads the private NewRootSelected field by
                    // reflection as an EventHandler and calls it with the form as sender, as
                    // picking a new root in the window would.
                    Find<TextBox>(form, "textBoxJaldetiaRoot").Text = chosen;
                    ((EventHandler)typeof(MainForm).GetField("NewRootSelected", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form))(form, EventArgs.Empty);
                }));

                // All four labels are read in one Invoke, so they reflect the same moment.
                string[] shownValues = (string[])form.Invoke(new Func<string[]>(() => new[]
                {
                    Find<Label>(form, "labelLicenseKey").Text,
                    Find<Label>(form, "labelDBSchemaVersion").Text,
                    Find<Label>(form, "labelReportsVersion").Text,
                    Find<Label>(form, "labelMessage").Text,
                }));
                // The test expects the chosen root's key, the versions 4.30 and 1.50, and the
                // Ready message.
                Assert.Equal(new[] { "22222222-8b86-d011-b42d-00cf4fc964ff", "4.30", "1.50", "Ready" }, shownValues);
                // The button name is the failure message, so a failing assert names the button.
                foreach (string button in new[] { "buttonCheckForUpdates", "buttonUpgradeFromFile", "buttonManageConnections", "buttonNewLicenseKey", "buttonValidate", "buttonEditSettings", "buttonImportSettings" })
                {
                    Assert.True((bool)form.Invoke(new Func<bool>(() => Find<Button>(form, button).Enabled)), button);
                }
                // The scheduler restart button is expected to stay disabled after the change of
                // root.
                Assert.False((bool)form.Invoke(new Func<bool>(() => Find<Button>(form, "buttonRestartScheduler").Enabled)));
            });
        }

        [Fact]
        public void AnErrorReportedByABackgroundStepStaysInTheMessageLine()
        {
            string root = _sql.CreateRoot("33333333-8b86-d011-b42d-00cf4fc964ff");
            WithShownForm(root, form =>
            {
                StatusEventArgs failed = new StatusEventArgs();
                failed.Error = true;
                failed.Message = "Invalid report pack: Hash values do not match.";
                // ShowProgress is called from the test thread, as a background step would call it;
                // the message label is expected to keep the error text.
                form.ShowProgress(form, failed);
                Assert.Equal(failed.Message, (string)form.Invoke(new Func<string>(() => Find<Label>(form, "labelMessage").Text)));
            });
        }
    }
}
