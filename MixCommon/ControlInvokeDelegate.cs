namespace MixCommon
{
    /// <summary>
    /// A delegate that ControlInvoke runs on a control's UI thread.
    /// </summary>
    public delegate T ControlInvokeDelegate<T>();
}
