namespace MixCommon
{
    /// <summary>
    /// Receives the log lines of the wizard and the instrument.
    /// </summary>
    public interface IConsole
    {
        void Log(string line);

        void Log(byte b);
    }
}
