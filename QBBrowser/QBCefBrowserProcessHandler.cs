/*
 * Copies every URL map entry into a new dictionary when CEF creates a render process thread and
 * stores it at index 0 of the extra info, so the subprocess receives the same URLs.
 */
namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Xilium.CefGlue;

    internal class QBCefBrowserProcessHandler : CefBrowserProcessHandler
    {
        protected override void OnRenderProcessThreadCreated(CefListValue extraInfo)
        {
            base.OnRenderProcessThreadCreated(extraInfo);
            // Creating CefDictionaryValue for CEF to SUbprocess Commmunication of URLSs
            CefDictionaryValue dict = CefDictionaryValue.Create();
            if (Common.Constants.URLConfig.URLMap != null)
            {
                foreach (var key in Common.Constants.URLConfig.URLMap.Keys)
                {
                    dict.SetString(key, Common.Constants.URLConfig.URLMap[key]);
                }
            }
            // An empty dictionary is still set when the map is null, so index 0 is present either
            // way.
            extraInfo.SetDictionary(0, dict);
        }
    }
}
