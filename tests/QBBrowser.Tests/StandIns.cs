using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Xilium.CefGlue;
using Xunit;

// The handlers share static state (URLConfig, the cache manager, the sign-up flag).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QBOWinClient.Tests
{
    /// <summary>
    /// A browser that records the process messages sent to its renderer and the closing of its
    /// host.
    /// </summary>
    class RecordingBrowser : CefBrowser
    {
        /// <summary>
        /// Every message given to SendProcessMessage, in call order; the target process is not
        /// kept.
        /// </summary>
        public readonly List<CefProcessMessage> Sent = new List<CefProcessMessage>();
        /// <summary>
        /// One host per browser, so a test can check Host.Closed after the handler closes it.
        /// </summary>
        public readonly RecordingHost Host = new RecordingHost();
        public override CefBrowserHost GetHost()
        {
            return Host;
        }

        public override bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            Sent.Add(message);
            return true;
        }
    }

    class RecordingHost : CefBrowserHost
    {
        public bool Closed;

        public override void CloseBrowser(bool forceClose)
        {
            Closed = true;
        }
    }

    class RecordingCallback : CefCallback
    {
        /// <summary>
        /// A count rather than a flag, so a single Continue can be told from a repeated one.
        /// </summary>
        public int Continued;

        public override void Continue()
        {
            Continued++;
        }
    }

    class RecordingJSDialogCallback : CefJSDialogCallback
    {
        /// <summary>
        /// Null until Continue runs, then the success value of the last call; userInput is not
        /// kept.
        /// </summary>
        public bool? Success;

        public override void Continue(bool success, string userInput)
        {
            Success = success;
        }
    }

    /// <summary>
    /// A finished URL request with the given status and response.
    /// </summary>
    class FinishedUrlRequest : CefUrlRequest
    {
        private readonly CefUrlRequestStatus status;
        private readonly CefResponse response;

        public FinishedUrlRequest(CefUrlRequestStatus status, CefResponse response)
        {
            this.status = status;
            this.response = response;
        }

        public override CefUrlRequestStatus RequestStatus
        {
            get { return status; }
        }

        public override CefResponse GetResponse()
        {
            return response;
        }
    }

    /// <summary>
    /// Keeps every message notified, in order.
    /// </summary>
    class RecordingMessageProvider : IMessageProvider
    {
        public readonly List<object> Sent = new List<object>();

        /// <summary>
        /// Registration is ignored, so a notification reaches no handler and is seen only through
        /// Sent.
        /// </summary>
        public void Register<TMessage>(Action<TMessage> handler)
        {
        }

        public void Unregister<TMessage>(Action<TMessage> handler)
        {
        }

        public void Notify<TMessage>(TMessage message)
        {
            Sent.Add(message);
        }
    }

    static class Cef
    {
        /// <summary>
        /// Calls a handler method the way CEF does (they are protected); out and ref values come
        /// back in args.
        /// </summary>
        public static object Call(object handler, string method, params object[] args)
        {
            // Instance members of the runtime type, public or not, are searched. GetMethod throws
            // AmbiguousMatchException for an overloaded name, and m is null when no method
            // matches.
            MethodInfo m = handler.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m.Invoke(handler, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the handler's own exception with its stack trace, so tests see that
                // type rather than TargetInvocationException. The throw after it only satisfies
                // the compiler.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static CefProcessMessage Message(string name, params object[] args)
        {
            CefProcessMessage message = CefProcessMessage.Create(name);
            // Argument i gets args[i]: a bool as a bool, a CefDictionaryValue as a dictionary,
            // anything else cast to string, so an int throws InvalidCastException. For example,
            // Message("x", true, "a") sets index 0 to true and index 1 to "a".
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is bool)
                {
                    message.Arguments.SetBool(i, (bool)args[i]);
                }
                else if (args[i] is CefDictionaryValue)
                {
                    message.Arguments.SetDictionary(i, (CefDictionaryValue)args[i]);
                }
                else
                {
                    message.Arguments.SetString(i, (string)args[i]);
                }
            }
            return message;
        }

        /// <summary>
        /// Sets a private static property: the values config.json would bring.
        /// </summary>
        public static void SetStatic(Type type, string name, object value)
        {
            // The target is null because the property is static; an unknown name makes GetProperty
            // return null.
            type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
        }

        public static Dictionary<string, string> StaticDictionary(Type type, string name)
        {
            // Only non-public static fields are found; the class's own dictionary is returned, so
            // changes reach it.
            return (Dictionary<string, string>)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }
    }
}
