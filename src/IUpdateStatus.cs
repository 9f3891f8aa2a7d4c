using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MixCommon;

namespace MixFirmware
{
    /// <summary>
    /// Interface for updating status log and shutting down/starting up the instrument.
    /// </summary>
    interface IUpdateStatus
    {
        /// <summary>
        /// Sets the status text on the first line.
        /// </summary>
        /// <param name="text">Text to be set.</param>
        void SetStatus1(string text);
        /// <summary>
        /// Sets the status text on the second line.
        /// </summary>
        /// <param name="text">Text to be set.</param>
        void SetStatus2(string text);
        /// <summary>
        /// Turn on the progress bar indicator.
        /// </summary>
        void ShowProgressBar();
        /// <summary>
        /// If the backgute worker is running, setting this
        /// property to true causes the machine to ask for
        /// Cancel confimation.
        /// </summary>
        /// <remarks>
        /// Do not set the cancel status to anything
        /// additional from this interface.
        /// </remarks>
        bool ShowCancelWarning { get; set; }
        /// <summary>
        /// This is the thread.
        /// </summary>
        BackgroundWorker UpdateWorker { get; set; }
        /// <summary>
        /// Called from the update's worker thread, so implementations must marshal UI work. Returns
        /// true only if the restart command was accepted, and returns only after waiting for the
        /// instrument to come back.
        /// </summary>
        bool RestartMachine();
        /// <summary>
        /// Show a message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="buttons">The buttons to show.</param>
        /// <param name="icon">The icon to show.</param>
        /// <returns>Result from the dialog.</returns>
        DialogResult ShowMessage(String message, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
