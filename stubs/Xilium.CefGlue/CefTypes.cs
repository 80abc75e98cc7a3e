// Plain stand-in for Chromium Embedded (CEF) and its CefGlue .NET wrapper: no renderer, no JS
// engine, no IPC. The value, settings and callback types: values keep what is set on them and
// give it back; callbacks do nothing, since no browser waits on them. Enum members are the ones
// the code names, with CEF's numbers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// In this stub the arguments are dropped, while CefGlue's CefMainArgs keeps them to hand to
    /// CEF.
    /// </summary>
    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public sealed class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }

        public bool SingleProcess { get; set; }

        public string UserAgent { get; set; }

        public string BrowserSubprocessPath { get; set; }

        public CefLogSeverity LogSeverity { get; set; }
    }

    public class CefBrowserSettings
    {
    }

    public class CefWindowInfo
    {
        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }

        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// Only X and Y of the rectangle are kept in this stub, and the parent handle, width and
        /// height are dropped, while CEF's window info stores the parent handle and the whole
        /// rectangle for the child window.
        /// </summary>
        public virtual void SetAsChild(IntPtr parentHandle, CefRectangle rect)
        {
            X = rect.X;
            Y = rect.Y;
        }

        public virtual void SetAsPopup(IntPtr parentHandle, string windowName)
        {
        }
    }

    public struct CefRectangle
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public struct CefPoint
    {
    }

    public class CefCommandLine
    {
        public virtual void AppendSwitch(string name)
        {
        }
    }

    public class CefCookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public bool Secure { get; set; }

        public bool HttpOnly { get; set; }

        public DateTime Creation { get; set; }

        public DateTime LastAccess { get; set; }
    }

    public class CefRequest
    {
        public string Url { get; set; }

        public string Method { get; set; }

        public CefUrlRequestOptions Options { get; set; }

        /// <summary>
        /// In this stub this gives a new, empty collection on every call, since the request holds
        /// no headers, while CefGlue gives the headers set on the request.
        /// </summary>
        public virtual NameValueCollection GetHeaderMap()
        {
            return new NameValueCollection();
        }
    }

    public class CefResponse : IDisposable
    {
        private NameValueCollection _headers = new NameValueCollection();

        public int Status { get; set; }

        public string StatusText { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// A copy, as in CEF; changing it does not change the response.
        /// </summary>
        public virtual NameValueCollection GetHeaderMap()
        {
            return new NameValueCollection(_headers);
        }

        public virtual void SetHeaderMap(NameValueCollection headers)
        {
            _headers = new NameValueCollection(headers);
        }

        public virtual void Dispose()
        {
        }
    }

    public class CefProcessMessage
    {
        protected CefProcessMessage(string name)
        {
            Name = name;
            Arguments = new CefListValue();
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name);
        }

        public virtual string Name { get; }

        public virtual CefListValue Arguments { get; }
    }

    /// <summary>
    /// Setting an index past the end grows the list; reading a missing index or a value of
    /// another type gives the type's default.
    /// </summary>
    public class CefListValue
    {
        private readonly List<object> _values = new List<object>();

        public virtual int Count
        {
            get { return _values.Count; }
        }

        public virtual bool SetString(int index, string value)
        {
            return Set(index, value);
        }

        public virtual string GetString(int index)
        {
            return Get(index) as string;
        }

        public virtual bool SetBool(int index, bool value)
        {
            return Set(index, value);
        }

        public virtual bool GetBool(int index)
        {
            object value = Get(index);
            return value is bool && (bool)value;
        }

        public virtual bool SetDictionary(int index, CefDictionaryValue value)
        {
            return Set(index, value);
        }

        public virtual CefDictionaryValue GetDictionary(int index)
        {
            return Get(index) as CefDictionaryValue;
        }

        private bool Set(int index, object value)
        {
            if (index < 0)
            {
                return false;
            }
            while (_values.Count <= index)
            {
                _values.Add(null);
            }
            _values[index] = value;
            return true;
        }

        private object Get(int index)
        {
            return index >= 0 && index < _values.Count ? _values[index] : null;
        }
    }

    /// <summary>
    /// Reading a missing key or a value of another type gives the type's default.
    /// </summary>
    public class CefDictionaryValue
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static CefDictionaryValue Create()
        {
            return new CefDictionaryValue();
        }

        public virtual string[] GetKeys()
        {
            return _values.Keys.ToArray();
        }

        public virtual bool SetString(string key, string value)
        {
            _values[key] = value;
            return true;
        }

        public virtual string GetString(string key)
        {
            return Get(key) as string;
        }

        public virtual bool SetBool(string key, bool value)
        {
            _values[key] = value;
            return true;
        }

        public virtual bool GetBool(string key)
        {
            object value = Get(key);
            return value is bool && (bool)value;
        }

        public virtual bool SetInt(string key, int value)
        {
            _values[key] = value;
            return true;
        }

        public virtual int GetInt(string key)
        {
            object value = Get(key);
            return value is int ? (int)value : 0;
        }

        private object Get(string key)
        {
            object value;
            _values.TryGetValue(key, out value);
            return value;
        }
    }

    public class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }

        public CefEventFlags Modifiers { get; set; }

        public int WindowsKeyCode { get; set; }
    }

    public class CefContextMenuParams
    {
        public CefContextMenuTypeFlags ContextMenuType { get; set; }
    }

    public class CefMenuModel
    {
        public virtual bool Clear()
        {
            return true;
        }
    }

    public class CefDragData
    {
        public bool IsLink { get; set; }
    }

    public class CefDownloadItem
    {
    }

    public class CefPopupFeatures
    {
    }

    public class CefSslInfo
    {
    }

    public class CefAllowCertificateErrorCallback
    {
    }

    public class CefCallback
    {
        public virtual void Continue()
        {
        }
    }

    public class CefBeforeDownloadCallback
    {
        public virtual void Continue(string downloadPath, bool showDialog)
        {
        }
    }

    public class CefFileDialogCallback
    {
        public virtual void Continue(int selectedAcceptFilter, string[] filePaths)
        {
        }

        public virtual void Cancel()
        {
        }
    }

    public class CefJSDialogCallback
    {
        public virtual void Continue(bool success, string userInput)
        {
        }
    }

    public enum CefProcessId
    {
        Browser = 0,
        Renderer = 1,
    }

    public enum CefThreadId
    {
        IO = 6,
    }

    public enum CefLogSeverity
    {
        Disable = 99,
    }

    public enum CefUrlRequestStatus
    {
        Success = 1,
    }

    [Flags]
    public enum CefUrlRequestOptions
    {
        SkipCache = 1,
        AllowCachedCredentials = 2,
    }

    [Flags]
    public enum CefContextMenuTypeFlags
    {
        None = 0,
        Selection = 0x10,
        Editable = 0x20,
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        IsKeyPad = 1 << 9,
    }

    public enum CefKeyEventType
    {
        RawKeyDown = 0,
    }

    [Flags]
    public enum CefFileDialogMode
    {
        Open = 0,
        OpenMultiple = 1,
        Save = 3,
        OverwritePromptFlag = 0x01000000,
        HideReadOnlyFlag = 0x02000000,
    }

    public enum CefJSDialogType
    {
        Alert = 0,
        Confirm = 1,
        Prompt = 2,
    }

    [Flags]
    public enum CefV8PropertyAttribute
    {
        None = 0,
    }

    public enum CefErrorCode
    {
    }

    public enum CefNavigationType
    {
    }

    public enum CefFocusSource
    {
    }

    [Flags]
    public enum CefDragOperationsMask
    {
    }
}
