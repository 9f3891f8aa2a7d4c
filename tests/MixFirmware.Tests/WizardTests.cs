/*
 * Drives the Wizard form on a UI thread: it finds controls by name, clicks its buttons, and pumps
 * messages until a condition holds. One test walks through the steps and back with a missing, an
 * invalid and a valid file. The other uses a port path not made by Fixtures.Port and expects the
 * intro to report an error and offer only Close. Reflection reads the intro's background worker so
 * Next is not clicked while that check still runs.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MixFirmware.Properties;
using MixHardware.Delta;
using Xunit;

namespace MixFirmware.Tests
{
    /// <summary>
    /// The full wizard: Intro, Browse and Upload with the Next and Back buttons.
    /// </summary>
    public class WizardTests
    {
        [Fact]
        public void FullWizardStaysOnBrowseUntilTheFileChecksThenUpdates()
        {
            Fixtures.UiThread();
            string dir = Fixtures.NewDir();
            string port = Fixtures.Port(dir);
            string archive = Fixtures.Archive(dir);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not firmware");
            Wizard wizard = new Wizard(new DeltaInstrument(port, null), null, false, null, Wizard.ShowSteps.All);
            wizard.Show();
            Button next = Find<Button>(wizard, "buttonNext");
            TextBox path = Find<TextBox>(wizard, "textBoxFile");

            // Waits for the intro's worker to finish as well as for Next, since Next alone could
            // be enabled while the check is still running.
            Fixtures.Pump(() => next.Enabled && !IntroWorker(wizard).IsBusy);
            next.PerformClick();
            Assert.IsType<BrowseStep>(Current(wizard));
            // With an empty path, the check fails and the wizard stays on Browse.
            next.PerformClick();
            Assert.IsType<BrowseStep>(Current(wizard));
            path.Text = Path.Combine(dir, "notes.txt");
            next.PerformClick();
            Assert.IsType<BrowseStep>(Current(wizard));
            // The exception message from the check replaces the loading text in the status label.
            Assert.Equal("File could not be validated.", Find<Label>(Current(wizard), "labelStatus").Text);

            Find<Button>(wizard, "buttonBack").PerformClick();
            Assert.IsType<IntroStep>(Current(wizard));
            Fixtures.Pump(() => next.Enabled);
            next.PerformClick();
            path.Text = archive;
            next.PerformClick();
            Assert.IsType<UploadStep>(Current(wizard));
            Button cancel = Find<Button>(wizard, "buttonCancel");
            // After the update finishes, the Cancel button reads Finish.
            Fixtures.Pump(() => wizard.Finished && cancel.Enabled);
            Assert.Equal(Resources.Finish, cancel.Text);
            wizard.Close();
            // Closing after a finished update gives OK.
            Assert.Equal(DialogResult.OK, wizard.DialogResult);
        }

        [Fact]
        public void IntroWithoutInstrumentShowsErrorAndClose()
        {
            Fixtures.UiThread();
            Wizard wizard = new Wizard(new DeltaInstrument(Path.Combine(Fixtures.NewDir(), "COM9"), null), null, false, null, Wizard.ShowSteps.All);
            wizard.Show();
            Button cancel = Find<Button>(wizard, "buttonCancel");

            Fixtures.Pump(() => cancel.Text == Resources.Close && cancel.Enabled);
            Assert.Equal(Resources.FirmwareIntroError, Find<Label>(wizard, "labelIntro").Text);
            // Next stays disabled, so the user can only close.
            Assert.False(Find<Button>(wizard, "buttonNext").Enabled);
            wizard.Close();
            // Closing after the intro error gives Cancel.
            Assert.Equal(DialogResult.Cancel, wizard.DialogResult);
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls and takes the first one of type T. First throws if
            // there is none.
            return parent.Controls.Find(name, true).OfType<T>().First();
        }

        /// <summary>
        /// The intro's connection check, which must be done before the step is entered again.
        /// </summary>
        static BackgroundWorker IntroWorker(Wizard wizard)
        {
            IntroStep intro = wizard.Controls["panelStep"].Controls.OfType<IntroStep>().Single();
            // Reads IntroStep's non-public instance field named worker by reflection.
            return (BackgroundWorker)typeof(IntroStep).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(intro);
        }

        static WizardStep Current(Wizard wizard)
        {
            // Steps sit in panelStep and only the current one is visible. Single throws if none or
            // several are visible.
            return wizard.Controls["panelStep"].Controls.OfType<WizardStep>().Single(step => step.Visible);
        }
    }
}
