using System;
using System.Windows.Forms;

namespace MixCommon
{
    /// <summary>
    /// User control whose controls may be changed from worker threads.
    /// </summary>
    public class XUserControl : UserControl
    {
        /// <summary>
        /// Runs the delegate on the control's UI thread and returns its value.
        /// </summary>
        public T ControlInvoke<T>(ControlInvokeDelegate<T> method)
        {
            return InvokeRequired ? (T)Invoke(method) : method();
        }

        /// <summary>
        /// Shows a message box on the owner's UI thread, captioned as the owner's form is.
        /// </summary>
        public DialogResult ShowMessage(Control owner, String message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            ControlInvokeDelegate<DialogResult> show = delegate
            {
                Form form = owner.FindForm();
                return MessageBox.Show(form, message, form == null ? String.Empty : form.Text, buttons, icon);
            };
            return owner.InvokeRequired ? (DialogResult)owner.Invoke(show) : show();
        }
    }
}
