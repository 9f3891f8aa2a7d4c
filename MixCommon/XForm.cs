using System.Windows.Forms;

namespace MixCommon
{
    /// <summary>
    /// Form whose controls may be changed from worker threads.
    /// </summary>
    public class XForm : Form
    {
        /// <summary>
        /// Runs the delegate on the form's UI thread and returns its value.
        /// </summary>
        public T ControlInvoke<T>(ControlInvokeDelegate<T> method)
        {
            return InvokeRequired ? (T)Invoke(method) : method();
        }
    }
}
