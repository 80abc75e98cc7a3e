namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Xilium.CefGlue;

    /// <summary>
    /// Lets a drag continue only when it carries a link.
    /// </summary>
    internal class QBCefDragHandler : CefDragHandler
    {
    
        #region Instance Methods

        /// <summary>
        /// Called when a drag event enters the browser; reports whether the dragged data is a link.
        /// </summary>
        protected override bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
        {
            // Returning true cancels the drag, so link drags are blocked and all other data is let
            // through.
            return dragData.IsLink;
        }

        #endregion
    }
}
