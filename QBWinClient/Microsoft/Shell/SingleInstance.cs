using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user. The first instance holds a named mutex and
    /// listens on an IPC channel of the same name; a later instance sends its command-line
    /// arguments over that channel, where the first instance hands them to
    /// ISingleInstanceApp.SignalExternalCommandLineArgs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const string RemoteServiceName = "SingleInstanceApplicationService";

        private static Mutex singleInstanceMutex;
        private static IpcServerChannel channel;

        /// <summary>
        /// True when this process is the first instance; otherwise the arguments of this process
        /// (without the exe path) have been sent to the first instance and false is returned.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + "." + Environment.UserName;
            string channelName = applicationIdentifier + ".IPCChannel";

            bool firstInstance;
            Mutex mutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                singleInstanceMutex = mutex;
                channel = new IpcServerChannel(channelName);
                ChannelServices.RegisterChannel(channel, false);
                RemotingServices.Marshal(new IPCRemoteService(), RemoteServiceName);
            }
            else
            {
                mutex.Close();
                IList<string> args = NativeMethods.CommandLineToArgvW(Environment.CommandLine).Skip(1).ToList();
                SignalFirstInstance(channelName, args);
            }
            return firstInstance;
        }

        /// <summary>
        /// Gives up the mutex and the channel so that a new process can become the first
        /// instance. Safe to call more than once.
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }

            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, false);
            try
            {
                string remotingServiceUrl = "ipc://" + channelName + "/" + RemoteServiceName;
                IPCRemoteService firstInstanceRemoteService = (IPCRemoteService)RemotingServices.Connect(typeof(IPCRemoteService), remotingServiceUrl);
                firstInstanceRemoteService.InvokeFirstInstance(args);
            }
            catch (RemotingException)
            {
                // The first instance is still starting or already closing; this launch just ends.
            }
            finally
            {
                ChannelServices.UnregisterChannel(clientChannel);
            }
        }

        /// <summary>
        /// The object the first instance publishes on its channel.
        /// </summary>
        private class IPCRemoteService : MarshalByRefObject
        {
            public void InvokeFirstInstance(IList<string> args)
            {
                Application application = Application.Current;
                if (application != null)
                {
                    // Normal priority runs after the start-up that Run queues, so the app is set
                    // up before it is asked to come forward.
                    application.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }

            /// <summary>
            /// No lease: the published object must live as long as the first instance.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
