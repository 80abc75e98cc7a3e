/*
 * Replaces CEF's file chooser with Microsoft.Win32 dialogs for the open, open-multiple and save
 * modes, each starting in the user's Documents folder. OnFileDialog picks a helper by matching the
 * exact mode value including its flag bits. Each helper shows its dialog modally, then either
 * continues the CEF callback with the chosen paths and the filter index CEF passed in, or cancels
 * it. Returning true tells CEF the dialog is handled; any other mode combination falls back to the
 * base handler.
 */
namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Microsoft.Win32;
    using System;
    using System.Windows;
    using Xilium.CefGlue;

    /// <summary>
    /// The Dialog handler.
    /// </summary>
    internal class QBCefDialogHandler : CefDialogHandler
    {
        private readonly QBCefBrowser _core;
        /// <summary>
        /// Resolved once when the type is first used; every dialog shown here opens in this folder.
        /// </summary>
        private static string myDocumentsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public QBCefDialogHandler(QBCefBrowser core)
        {
            _core = core;
        }

        protected override bool OnFileDialog(CefBrowser browser, CefFileDialogMode mode, string title, 
                                             string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, 
                                             CefFileDialogCallback callback)
        {
            bool? action = false;
            switch (mode)
            {
                // Cases compare the whole flag combination, so Open without both
                // OverwritePromptFlag and HideReadOnlyFlag set does not match here and goes to the
                // base handler.
                case CefFileDialogMode.Open | CefFileDialogMode.OverwritePromptFlag | CefFileDialogMode.HideReadOnlyFlag:
                    action = OpenFileDialog(selectedAcceptFilter, callback, action);
                    // True is returned after the helper has already continued or canceled the
                    // callback.
                    return true;
                case CefFileDialogMode.OpenMultiple | CefFileDialogMode.OverwritePromptFlag | CefFileDialogMode.HideReadOnlyFlag:
                    action = OpenMultipleFileDialog(selectedAcceptFilter, callback, action);
                    return true;
                case CefFileDialogMode.Save | CefFileDialogMode.OverwritePromptFlag | CefFileDialogMode.HideReadOnlyFlag:
                    action = SaveFileDialog(browser, defaultFilePath, acceptFilters, selectedAcceptFilter, callback, action);
                    return true;
                default:
                    break;
            }
            return base.OnFileDialog(browser, mode, title, defaultFilePath, acceptFilters, selectedAcceptFilter, callback);
        }

        private static bool? OpenFileDialog(int selectedAcceptFilter, CefFileDialogCallback callback, bool? openOrCancel)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "All files (*.*)|*.*";
            dialog.InitialDirectory = myDocumentsFolderPath;
            openOrCancel = dialog.ShowDialog();
            // ShowDialog returns null or false when the user cancels or closes the dialog; both
            // lead to Cancel so the callback always gets an answer.
            if (openOrCancel.HasValue && openOrCancel.Value == true)
            {
                // The single chosen path is trimmed of surrounding whitespace and passed to CEF as
                // a one-element array.
                string[] result = new string[] { dialog.FileName.Trim() };
                callback.Continue(selectedAcceptFilter, result);
            }
            else
            {
                callback.Cancel();
            }
            return openOrCancel;
        }

        private static bool? OpenMultipleFileDialog(int selectedAcceptFilter, CefFileDialogCallback callback, bool? openOrCancel)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "All files (*.*)|*.*";
            dialog.InitialDirectory = myDocumentsFolderPath;
            openOrCancel = dialog.ShowDialog();            
            if (openOrCancel.HasValue && openOrCancel.Value == true)
            {
                // FileNames holds every selected path and is passed to CEF untrimmed.
                callback.Continue(selectedAcceptFilter, dialog.FileNames);
            }
            else
            {
                callback.Cancel();
            }
            return openOrCancel;
        }

        private static bool? SaveFileDialog(CefBrowser browser, string defaultFilePath, string[] acceptFilters, 
                                     int selectedAcceptFilter, CefFileDialogCallback callback, bool? openOrCancel)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            // Only the first accept filter is used, and it is treated as an extension that starts
            // with one leading character to drop.
            if (acceptFilters != null && acceptFilters.Length != 0 && !String.IsNullOrEmpty(acceptFilters[0]))
            {
                // Example: ".pdf" gives the filter "pdf files (*.pdf)|*.pdf", where Substring(1)
                // removes the dot for the label.
                dialog.Filter = acceptFilters[0].Substring(1) + " files (*" + acceptFilters[0] + ")|*" + acceptFilters[0];
            }
            else
            {
                dialog.Filter = "All files (*.*)|*.*";
            }
            // The name CEF suggests is preset in the dialog's file name box.
            dialog.FileName = defaultFilePath;
            dialog.InitialDirectory = myDocumentsFolderPath;
            openOrCancel = dialog.ShowDialog();
            if (openOrCancel.HasValue && openOrCancel.Value == true)
            {
                string[] result = new string[] { dialog.FileName.Trim() };
                callback.Continue(selectedAcceptFilter, result);
            }
            else
            {
                callback.Cancel();
            }

            // close popup
            if (browser.IsPopup)
            {
                // The popup is closed after the dialog whether it was accepted or canceled;
                // passing false lets the page's unload handlers run first.
                browser.GetHost().CloseBrowser(false);
            }

            return openOrCancel;
        }
    }
}
