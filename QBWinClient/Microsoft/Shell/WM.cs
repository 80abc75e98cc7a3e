namespace Microsoft.Shell
{
    /// <summary>
    /// Window message numbers, as a NativeMethods.MessageHandler receives them. No message is
    /// handled by name in this program, so none is listed.
    /// </summary>
    internal enum WM
    {
    }
}
