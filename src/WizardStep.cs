using System.Windows.Forms;
using MixCommon;
using MixHardware;

namespace MixFirmware
{
    /// <summary>
    /// Base of the wizard's steps. The Wizard hands every step its shared buttons and context, and
    /// enters and leaves the steps in turn.
    /// </summary>
    public class WizardStep : XUserControl
    {
        public Button ButtonNext { get; set; }

        public Button ButtonBack { get; set; }

        public Button ButtonCancel { get; set; }

        public Wizard Wizard { get; set; }

        public IdaxPlatform Instr { get; set; }

        public bool ServiceMode { get; set; }

        public IConsole Console { get; set; }

        /// <summary>
        /// Called when the step becomes the current one.
        /// </summary>
        public virtual void EnterStep() { }

        /// <summary>
        /// Called when the wizard moves on from the step.
        /// </summary>
        public virtual void LeaveStep() { }

        /// <summary>
        /// Returning false keeps the wizard open.
        /// </summary>
        public virtual bool Closing()
        {
            return true;
        }

        /// <summary>
        /// Gets whether the wizard may be cancelled at this step.
        /// </summary>
        public virtual bool CancelOk { get; protected set; }
    }
}
