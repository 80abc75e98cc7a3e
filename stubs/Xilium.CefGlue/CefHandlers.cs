// Plain stand-in for Chromium Embedded (CEF) and its CefGlue .NET wrapper: no renderer, no JS
// engine, no IPC. These are the handler base classes the code derives from; each member that is
// not abstract returns what CEF does when the handler leaves the call alone (false, null or
// nothing). Nothing here calls a handler, so a test calls the overrides itself.
using System;
using System.IO;

namespace Xilium.CefGlue
{
    public abstract class CefApp
    {
        protected virtual CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return null;
        }

        protected virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }

        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }
    }

    public abstract class CefBrowserProcessHandler
    {
        protected virtual void OnRenderProcessThreadCreated(CefListValue extraInfo)
        {
        }
    }

    public abstract class CefRenderProcessHandler
    {
        protected virtual bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigationType, bool isRedirect)
        {
            return false;
        }

        protected virtual void OnRenderThreadCreated(CefListValue extraInfo)
        {
        }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }
    }

    public abstract class CefClient
    {
        protected virtual CefFocusHandler GetFocusHandler()
        {
            return null;
        }

        protected virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        protected virtual CefDownloadHandler GetDownloadHandler()
        {
            return null;
        }

        protected virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        protected virtual CefRequestHandler GetRequestHandler()
        {
            return null;
        }

        protected virtual CefKeyboardHandler GetKeyboardHandler()
        {
            return null;
        }

        protected virtual CefDragHandler GetDragHandler()
        {
            return null;
        }

        protected virtual CefContextMenuHandler GetContextMenuHandler()
        {
            return null;
        }

        protected virtual CefJSDialogHandler GetJSDialogHandler()
        {
            return null;
        }

        protected virtual CefDialogHandler GetDialogHandler()
        {
            return null;
        }

        protected virtual CefDisplayHandler GetDisplayHandler()
        {
            return null;
        }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }
    }

    public abstract class CefContextMenuHandler
    {
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
        }

        protected virtual bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            return false;
        }
    }

    public abstract class CefDialogHandler
    {
        protected virtual bool OnFileDialog(CefBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefFileDialogCallback callback)
        {
            return false;
        }
    }

    public abstract class CefDisplayHandler
    {
        protected virtual void OnTitleChange(CefBrowser browser, string title)
        {
        }
    }

    public abstract class CefDownloadHandler
    {
        protected virtual void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
        {
        }
    }

    public abstract class CefDragHandler
    {
        protected virtual bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
        {
            return false;
        }
    }

    public abstract class CefFocusHandler
    {
        protected virtual bool OnSetFocus(CefBrowser browser, CefFocusSource source)
        {
            return false;
        }
    }

    public abstract class CefJSDialogHandler
    {
        protected virtual bool OnJSDialog(CefBrowser browser, string originUrl, string acceptLang, CefJSDialogType dialogType, string messageText, string defaultPromptText, CefJSDialogCallback callback, out bool suppressMessage)
        {
            suppressMessage = false;
            return false;
        }

        protected virtual bool OnBeforeUnloadDialog(CefBrowser browser, string messageText, bool isReload, CefJSDialogCallback callback)
        {
            return false;
        }

        protected virtual void OnResetDialogState(CefBrowser browser)
        {
        }

        protected virtual void OnDialogClosed(CefBrowser browser)
        {
        }
    }

    public abstract class CefKeyboardHandler
    {
        protected virtual bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            return false;
        }
    }

    public abstract class CefLifeSpanHandler
    {
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            return false;
        }

        protected virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        protected virtual bool DoClose(CefBrowser browser)
        {
            return false;
        }

        protected virtual void OnBeforeClose(CefBrowser browser)
        {
        }
    }

    public abstract class CefLoadHandler
    {
        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }

        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
        }
    }

    public abstract class CefRequestHandler
    {
        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect)
        {
            return false;
        }

        protected virtual CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return null;
        }

        protected virtual bool OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return false;
        }

        protected virtual bool OnCertificateError(CefBrowser browser, CefErrorCode certError, string requestUrl, CefSslInfo sslInfo, CefAllowCertificateErrorCallback callback)
        {
            return false;
        }
    }

    /// <summary>
    /// CEF has no default for these; every subclass answers them.
    /// </summary>
    public abstract class CefResourceHandler
    {
        protected abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        protected abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);

        protected abstract bool CanGetCookie(CefCookie cookie);

        protected abstract bool CanSetCookie(CefCookie cookie);

        protected abstract void Cancel();
    }

    public abstract class CefUrlRequestClient
    {
        protected abstract void OnRequestComplete(CefUrlRequest request);

        protected abstract void OnUploadProgress(CefUrlRequest request, long current, long total);

        protected abstract void OnDownloadProgress(CefUrlRequest request, long current, long total);

        protected abstract void OnDownloadData(CefUrlRequest request, Stream data);
    }

    /// <summary>
    /// Run by CefRuntime.PostTask.
    /// </summary>
    public abstract class CefTask
    {
        protected internal abstract void Execute();
    }

    /// <summary>
    /// Run by CefV8Value.ExecuteFunction on a function made by CefV8Value.CreateFunction.
    /// </summary>
    public abstract class CefV8Handler
    {
        protected internal abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);
    }
}
