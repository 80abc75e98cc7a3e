// Plain stand-in for Chromium Embedded (CEF) and its CefGlue .NET wrapper: no renderer, no JS
// engine, no IPC. The runtime starts nothing and creates no browser; browsers, frames and script
// contexts are plain objects with virtual members, so a test can pass in a subclass that records
// the calls made on it.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        private static bool _initialized;

        public static void Load()
        {
        }

        /// <summary>
        /// No process here is a CEF child process, so this always gives -1, as CEF does in the
        /// browser process.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            _initialized = true;
        }

        public static void Shutdown()
        {
            _initialized = false;
        }

        /// <summary>
        /// Fails while the runtime is not initialized, as CEF does; otherwise runs the task at once
        /// on the calling thread instead of on the named CEF thread.
        /// </summary>
        public static bool PostTask(CefThreadId threadId, CefTask task)
        {
            if (!_initialized)
            {
                return false;
            }
            task.Execute();
            return true;
        }
    }

    public class CefBrowser : IDisposable
    {
        private CefBrowserHost _host;
        private CefFrame _mainFrame;

        public virtual bool IsPopup
        {
            get { return false; }
        }

        public virtual bool CanGoBack
        {
            get { return false; }
        }

        public virtual bool CanGoForward
        {
            get { return false; }
        }

        public virtual CefBrowserHost GetHost()
        {
            return _host ?? (_host = new CefBrowserHost());
        }

        public virtual CefFrame GetMainFrame()
        {
            return _mainFrame ?? (_mainFrame = new CefFrame());
        }

        /// <summary>
        /// The main frame, which has the focus when no other frame took it.
        /// </summary>
        public virtual CefFrame GetFocusedFrame()
        {
            return GetMainFrame();
        }

        /// <summary>
        /// There is no other process to deliver to; the message is accepted and dropped.
        /// </summary>
        public virtual bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            return true;
        }

        public virtual void StopLoad()
        {
        }

        public virtual void Reload()
        {
        }

        public virtual void GoBack()
        {
        }

        public virtual void GoForward()
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class CefBrowserHost : IDisposable
    {
        /// <summary>
        /// No browser is created, so no handler of the client is ever called.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url)
        {
        }

        public virtual void CloseBrowser(bool forceClose)
        {
        }

        public virtual void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
        }

        /// <summary>
        /// There is no native window.
        /// </summary>
        public virtual IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }

        public virtual void SetFocus(bool focus)
        {
        }

        public virtual void SetZoomLevel(double value)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class CefFrame
    {
        private string _url;
        private CefV8Context _v8Context;

        /// <summary>
        /// The last URL given to LoadUrl; null before any.
        /// </summary>
        public virtual string Url
        {
            get { return _url; }
        }

        public virtual CefV8Context V8Context
        {
            get { return _v8Context ?? (_v8Context = new CefV8Context()); }
        }

        /// <summary>
        /// A browser here has only its main frame.
        /// </summary>
        public virtual bool IsMain
        {
            get { return true; }
        }

        public virtual void LoadUrl(string url)
        {
            _url = url;
        }

        public virtual void Copy()
        {
        }

        public virtual void Cut()
        {
        }

        public virtual void Paste()
        {
        }

        public virtual void Delete()
        {
        }

        public virtual void Undo()
        {
        }

        public virtual void Redo()
        {
        }

        public virtual void SelectAll()
        {
        }
    }

    public class CefV8Context
    {
        private CefV8Value _global;

        /// <summary>
        /// No context is ever current: there is no script engine.
        /// </summary>
        public static CefV8Context GetCurrentContext()
        {
            return null;
        }

        public virtual CefV8Value GetGlobal()
        {
            return _global ?? (_global = CefV8Value.CreateObject(null));
        }

        /// <summary>
        /// There is no script engine, so evaluation always fails with an exception and no value.
        /// </summary>
        public virtual bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            returnValue = null;
            exception = new CefV8Exception("No script engine in this stand-in.");
            return false;
        }
    }

    public class CefV8Exception
    {
        public CefV8Exception(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A string, int or bool value, an object with named properties, or a function that calls its
    /// CefV8Handler. Getters of another kind of value give the type's default, as CEF does.
    /// </summary>
    public class CefV8Value
    {
        private readonly object _value;
        private readonly Dictionary<string, CefV8Value> _properties;
        private readonly string _functionName;
        private readonly CefV8Handler _handler;

        protected CefV8Value(object value)
        {
            _value = value;
        }

        private CefV8Value(string functionName, CefV8Handler handler)
        {
            _properties = new Dictionary<string, CefV8Value>();
            _functionName = functionName;
            _handler = handler;
        }

        public static CefV8Value CreateString(string value)
        {
            return new CefV8Value(value);
        }

        public static CefV8Value CreateInt(int value)
        {
            return new CefV8Value(value);
        }

        public static CefV8Value CreateObject(object accessor)
        {
            return new CefV8Value(null, null);
        }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            return new CefV8Value(name, handler);
        }

        public virtual bool IsObject
        {
            get { return _properties != null; }
        }

        public virtual string GetStringValue()
        {
            return _value as string;
        }

        public virtual int GetIntValue()
        {
            return _value is int ? (int)_value : 0;
        }

        public virtual bool GetBoolValue()
        {
            return _value is bool && (bool)_value;
        }

        /// <summary>
        /// The property set under key, or null when there is none.
        /// </summary>
        public virtual CefV8Value GetValue(string key)
        {
            CefV8Value value;
            if (_properties == null || !_properties.TryGetValue(key, out value))
            {
                return null;
            }
            return value;
        }

        public virtual bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            if (_properties == null)
            {
                return false;
            }
            _properties[key] = value;
            return true;
        }

        /// <summary>
        /// Calls the handler of a function made by CreateFunction and gives its return value; null
        /// when this is no such function or the handler reports an exception.
        /// </summary>
        public virtual CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            if (_handler == null)
            {
                return null;
            }
            CefV8Value returnValue;
            string exception;
            _handler.Execute(_functionName, obj, arguments, out returnValue, out exception);
            return exception == null ? returnValue : null;
        }
    }

    public class CefCookieManager
    {
        private static readonly CefCookieManager _global = new CefCookieManager();

        public static CefCookieManager Global
        {
            get { return _global; }
        }

        /// <summary>
        /// There is no cookie store behind this; the cookie is accepted for any absolute URL and
        /// refused otherwise, as CEF refuses an invalid URL.
        /// </summary>
        public virtual bool SetCookie(string url, CefCookie cookie)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri);
        }
    }

    /// <summary>
    /// Nothing is sent; the request never completes and calls no method of its client.
    /// </summary>
    public class CefUrlRequest
    {
        public static CefUrlRequest Create(CefRequest request, CefUrlRequestClient client)
        {
            return new CefUrlRequest();
        }

        public virtual CefUrlRequestStatus RequestStatus
        {
            get { return default(CefUrlRequestStatus); }
        }

        public virtual CefErrorCode RequestError
        {
            get { return default(CefErrorCode); }
        }

        public virtual CefResponse GetResponse()
        {
            return null;
        }
    }
}
