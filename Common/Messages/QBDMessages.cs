namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// Codes carried as the Message of AboutQBDialogWindowMessage and CloseLoginWindowMessage.
    /// </summary>
    public static class QBDMessages
    {
        public enum MSGS
        {
            CloseAboutQBDialogBox,
            Cancel
        }
    }
}
