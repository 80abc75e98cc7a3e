using Castle.Facilities.Startable;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.DAL;
using Intuit.FenriVex.QBOWinClient.DAL.Repository;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue;
using Intuit.FenriVex.QBOWinClient.QBView;
using Intuit.FenriVex.QBOWinClient.QBView.QBBrowser;
using Intuit.FenriVex.QBOWinClient.QBView.View;
using Intuit.FenriVex.QBOWinClient.QBView.Windsor;
using Intuit.FenriVex.QBOWinClient.Services.Companies;
using Intuit.FenriVex.QBOWinClient.Services.Favorites;
using Intuit.FenriVex.QBOWinClient.Services.KeyValue;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using Xilium.CefGlue;
using Intuit.FenriVex.BizLogic.Security;

namespace Intuit.FenriVex.QBOWinClient.QBWinClient
{
    /// <summary>
    /// Process-wide singleton that builds the Windsor container and runs start-up in a fixed order:
    /// database file, container, services and caches, CEF, then the first windows.
    /// </summary>
    public class Bootstrapper
    {
        public static readonly object LockInstance = new object();

        static private Common.Logging.ILogService logService = new Common.Logging.FileLogService(typeof(Bootstrapper));

        // An instance of MessageProvider used to send & receive messages between UI Components
        private IMessageProvider _messageProvider;
        private static Bootstrapper instance;

        #region private constructor

        private Bootstrapper()
        {
        }
        #endregion

        #region public members
        public static Bootstrapper Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // each creating an instance.
                if (instance == null)
                {
                    lock (LockInstance)
                    {
                        if (instance == null)
                        {
                            instance = new Bootstrapper();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// We are going to use Windsor as our IoC container. Generically, we can use any IOC container
        /// e.g. Castle.Microkernel, Structuremap, Castle.Windsor, Autofac, Ninject, Unity etc
        /// </summary>
        public IWindsorContainer Container
        {
            get;
            set;
        }

        /// <summary>
        /// Container must exist before anything below resolves from it, so InitContainer runs
        /// first.
        /// </summary>
        public void Init()
        {
            try
            {
                InitContainer();

                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

                // Every inner exception is reported and logged, and Handle gets true for each, so
                // none of them is rethrown.
                TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
                {
                    //Exceptions thrown by a Task which have been marked as observed.
                    //Disclaimer: The method by which we decide to mark an exception as observed 
                    //is for demo purposes only. Usually this flag will be set by the consumer of the task
                    //when it deems that the exception is properly handled.
                    eventArgs.SetObserved();

                    eventArgs.Exception.Handle(ex => { ExceptionHandlerQBWinClient.HandleQBWinClientException(ex, "Bootstrapper");  logService.Info ("BootStrapper::Init(), Inside UnobservedTaskException: Type is " + ex.GetType()); return true;  });
                };
                IMessageProvider messageProvider = Container.Resolve<IMessageProvider>();

                // Stored for the network handler, the login and analytics requests, and Exit,
                // which all send through this field.
                _messageProvider = messageProvider;

                Model.QBOConfigurationManager.InitializeConfigProperties(messageProvider);

                Model.QBWebCacheManager.Initialize(messageProvider);

                Model.QBOFTUWindowController.Initialize(messageProvider, ConfigurationManager.AppSettings["QboEnvironment"]);

                Model.DllReference.Initialize();

                // CEF is loaded and initialized before the login screen and the analytics web view
                // are requested.
                InitCef();

                InitLoginScreen();

                OpenAnalyticsWebView();

                QBCommandFactory.RegisterNativeQBCommands(messageProvider);
            }
            catch (Exception ex)
            {
                // Any start-up failure is only reported and tracked as a possible crash; Init
                // still returns normally, so callers cannot tell start-up stopped part way.
                ExceptionHandlerQBWinClient.HandleQBWinClientException(ex, "Bootstrapper");
                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_APPSTART, QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Activate the main window of the already running instance
        /// </summary>
        public void ActivateSingleInstanceApp()
        {
            // Needs Init to have built the container; before that Container is null.
            IMessageProvider messageProvider = Container.Resolve<IMessageProvider>();
            messageProvider.Notify(new ActivateSingleInstanceAppMessage());
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            //Notifies the MainWIndow to change the visibility of browser and error message
            ShowGeneralMessageOnMainShell generalMessageData = new ShowGeneralMessageOnMainShell();
            // Both branches set all three fields, so the receiver gets a complete state whichever
            // way the network changed.
            if (UtilityMethods.IsNetworkConnected())
            {
                generalMessageData.isMsgVisible = false;
                generalMessageData.GeneralMessage = string.Empty;
                generalMessageData.ShowBrowser = true;
            }
            else
            {
                generalMessageData.isMsgVisible = true;
                generalMessageData.GeneralMessage = "StrErrorNetworkNotConnectedMessage";
                generalMessageData.ShowBrowser = false;
            }
            _messageProvider.Notify(generalMessageData);
        }

        
        private void OpenAnalyticsWebView()
        {
            string urlString = QBAnalyticsWebTracker.Instance.GetUrlString();
            this._messageProvider.Notify(new ShowWebAnalyticsMessage(urlString));
        }


        /// <summary>
        /// Sends a message to open up the shell login
        /// </summary>
        private void InitLoginScreen()
        {
            _messageProvider.Notify(new ShowLoginWindowMessage());            
        }

        /// <summary>
        /// Checks if a fileName exists at the QBWinClient location.
        /// </summary>
        /// <param name="fileName">fileName should be just a filename without any path information</param>
        /// <returns></returns>
        private bool DbExist(string fileName)
        {
            // GetDbPath creates the folder if it is missing, so even this check can create the
            // directory.
            string dbPath = GetDbPath(fileName);
            logService.Debug(string.Format("BootStrapper::DbExist(), Checking if {0} exist at location: {1}", fileName, dbPath));
            return (File.Exists(dbPath));
        }

        /// <summary>
        /// Creates a destination DB file based upon the source.
        /// </summary>
        /// <param name="source">Source DB file</param>
        /// <param name="dest">Destination DB file</param>
        private void CopyDb(string source, string dest)
        {

            // The template is looked up in the executable's folder, where the build puts it, not
            // the folder returned by GetDbPath.
            string sourcePath = UtilityMethods.GetQBWinClientExePath();
            sourcePath = Path.Combine(sourcePath, source);

            string destPath = GetDbPath(dest);

            try
            {
                // File.Copy without overwrite throws if dest exists; a failure is only reported,
                // and start-up carries on with the same path.
                File.Copy(sourcePath, destPath);
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBWinClient.HandleQBWinClientException(ex, "Bootstrapper");
            }
        }

        /// <summary>
        /// Gets the full path where the DB file must be found in the QBWinClient folder.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetDbPath(string fileName)
        {
            // For "Data.qb" this gives the QBWinClient document folder joined with "Data.qb".
            string dbPath = UtilityMethods.GetQBWinClientDocumentPath();

            if (!(Directory.Exists(dbPath))) 
            {
                Directory.CreateDirectory(dbPath);
            }    

            dbPath = Path.Combine(dbPath, fileName);
            return dbPath;
        }

        public void InitContainer()
        {
            // The template is copied only when Data.qb is absent, so an existing database is never
            // replaced.
            if (!DbExist("Data.qb"))
            {
                logService.Info (string.Format("{0} doesn't exist",  "Data.qb"));
                CopyDb("DataTemplate.qb", "Data.qb");
            }    

            // Gives "DataSource=" followed by the full path of Data.qb in the document folder.
            string connectionString = string.Format("DataSource={0}",  GetDbPath("Data.qb"));

            Container = new WindsorContainer();
            // Facilities are added before Register; AsFactory below needs the typed factory
            // facility already present.
            Container.AddFacility<WindowActivatorFacility>();
            Container.AddFacility<Castle.Facilities.TypedFactory.TypedFactoryFacility>();

            // Singletons are shared for the container's lifetime; windows, view models and
            // QBContainer are transient, so each resolve gives a new instance.
            Container
                .Register(
                Component.For<IWindsorContainer>().Instance(this.Container),
                Component.For<IQBFactory>().AsFactory().LifeStyle.Singleton,
                Component.For<IMessageProvider>().ImplementedBy<MessageProvider>().LifeStyle.Singleton,
                Component.For<WindowManager>().ImplementedBy<WindowManager>().LifeStyle.Singleton,
                Component.For<MenuManager>().ImplementedBy<MenuManager>().LifeStyle.Singleton,
                Component.For<QBCefLaunch>().ImplementedBy<QBCefLaunch>().LifeStyle.Singleton,
                Component.For<UserControl>().ImplementedBy<QBToolbarUserControl>().LifeStyle.Singleton,
                Component.For<QBContainer>().ImplementedBy<QBContainer>().LifeStyle.Transient,
                // Services
                Component.For<IFavoritesService>().ImplementedBy<FavoritesService>().LifeStyle.Singleton,
                Component.For<INameValueService>().ImplementedBy<NameValueService>().LifeStyle.Singleton,
                Component.For<ICompanyService>().ImplementedBy<CompanyService>().LifeStyle.Singleton,
                // DAL
                Component.For<IDbContext>()
                    .ImplementedBy<QbContext>()
                    .DependsOn(new { connectionString = connectionString })
                    .LifeStyle.Singleton,
                // Repositories
                Component.For(typeof (IRepository<>))
                    .ImplementedBy(typeof (Repository<>))
                    .LifeStyle.Singleton,
                //add all the windows to the container
                Classes.FromAssemblyNamed("QBView").BasedOn<QBView.Interfaces.IWindow>()
                    .WithService.FromInterface()
                    .Configure(c => c.LifeStyle.Is(Castle.Core.LifestyleType.Transient)),

                //windows all have corresponding view model
                Classes.FromAssemblyNamed("ViewModel").BasedOn<IViewModel>()
                            .Configure(c => c.LifeStyle.Is(Castle.Core.LifestyleType.Transient))
                );

            //resolve commandfactory to register native commands before any menu actions gets fired
            Container.Resolve<QBContainer>();
            //resolve windowmanager to register Browser.CommandFinderService before any menu actions gets fired
            Container.Resolve<WindowManager>();
        }

        private static void InitCef()
        {
            // Load must come before any other CefRuntime call.
            CefRuntime.Load();

            var settings = new CefSettings();
            // CEF runs its own message loop thread, so the WPF dispatcher does not pump CEF
            // messages.
            settings.MultiThreadedMessageLoop = true;
            // Settings it to true caused the Global Search not to get enabled for the first time
            //Setting to false had an issue for M-store - Gave a blank page on clicking the transaction.
            settings.SingleProcess = false;
            
            // User agent order: app setting, then URL config "userAgent", then the fixed string
            // below.
            String userAgent = ConfigurationManager.AppSettings["UserAgent"];
            if (String.IsNullOrEmpty(userAgent))
            {
                userAgent = Common.Constants.URLConfig.GetUrl("userAgent");
                if (String.IsNullOrEmpty(userAgent))
                    userAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) IntuitEmbedded QBO-WIN/1.0.0 (QBOWeb)";
            }
            settings.UserAgent = userAgent;
            // Child processes run from this executable beside the client, not from the client
            // executable itself.
            settings.BrowserSubprocessPath = System.IO.Path.Combine(UtilityMethods.GetQBWinClientExePath(), "QBOWinsubproc.exe");
            settings.LogSeverity = CefLogSeverity.Disable;

            var mainArgs = new CefMainArgs(new string[] { });
 
            var app = new QBCefApplication();

            // In the main process this returns at once; its result is not used before Initialize.
            CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
            CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
        }

        public void Exit()
        {
            // Sent before Shutdown so the window is disposed while CEF is still running. Null
            // when Init failed before the provider was resolved.
            _messageProvider?.Notify(new DisposeHydrationWindowMessage());

            // Shutdown CEF, after all WebView closed
            CefRuntime.Shutdown();
        }

        /// <summary>
        /// Set Properties of a ViewModel
        /// </summary>
        /// <param name="target"></param>
        public void SetProperties(object target)
        {
            // A null target is ignored.
            if (target != null)
            {
                Type viewModel = target.GetType();
                foreach (PropertyInfo propInfo in viewModel.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Only public writable instance properties whose type is registered get a
                    // value; all others keep theirs.
                    if (propInfo.CanWrite && Container.Kernel.HasComponent(propInfo.PropertyType))
                    {
                        //Resolve to concrete type
                        object targetProperty = Container.Resolve(propInfo.PropertyType);
                        // Only SetValue failures are caught; an exception from Resolve above
                        // reaches the caller.
                        try
                        {
                            propInfo.SetValue(target, targetProperty, null);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerQBWinClient.HandleQBWinClientException(ex, "Bootstrapper");
                        }
                    }
                }
            }
        }
        #endregion

        public void TestEncryptedMenuXMLFileGeneration()
        {
           // Path is three folders above the working directory, so this works only when run from a
           // build output folder.
           DirectoryInfo directory = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\..\\..\\..\\Menus\\"); // Path to the project folder
            FileInfo[] files = directory.GetFiles("QBMenuDetailsOriginal*.xml");

            if(files == null || files.Length ==0)
            {
                logService.Error("Couldn't find any menu xml files to encrypt.");
                return;
            }

            foreach(var file in files)
            {
                string origFileName = file.FullName;
                // "QBMenuDetailsOriginal_x.xml" is written as "QBMenuDetails_x.xml" in the same
                // folder.
                string newFileName = file.FullName.Replace("QBMenuDetailsOriginal", "QBMenuDetails");
                if (File.Exists(origFileName))
                {
                    EncryptionHelpers.ConstantEncryptUsingRfc2898DeriveBytes(origFileName, newFileName);
                }
            }
        }
    }
}
