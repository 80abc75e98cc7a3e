namespace Intuit.FenriVex.QBOWinClient.Common.Logging
{
    /// <summary>
    /// Writes one line per call, at the level the method names, for the class the service was
    /// made for.
    /// </summary>
    public interface ILogService
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Fatal(string message);
    }
}
