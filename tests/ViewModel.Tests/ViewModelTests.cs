using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Interfaces;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Services.Favorites;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using Intuit.FenriVex.QBOWinClient.ViewModel.Interfaces;
using Xunit;

namespace QBOWinClient.Tests
{
    public class ViewModelTests
    {
        private readonly WindsorContainer container = new WindsorContainer();
        private readonly IQBFactory factory;
        private readonly IMessageProvider messageProvider;
        private readonly StoredFavorites favoritesService = new StoredFavorites();

        // Registered as Bootstrapper.InitContainer does for the factory, the message provider and
        // the view models. Bootstrapper takes the view models from Classes.FromAssemblyNamed("ViewModel");
        // under Mono that throws a TypeLoadException on MainWindowViewModel (its fields are WPF menu
        // types, and Mono has no PresentationFramework), so the view models that load are named here.
        public ViewModelTests()
        {
            container.AddFacility<TypedFactoryFacility>();
            container.Register(
                Component.For<IQBFactory>().AsFactory().LifeStyle.Singleton,
                Component.For<IMessageProvider>().ImplementedBy<MessageProvider>().LifeStyle.Singleton,
                Component.For<IFavoritesService>().Instance(favoritesService),
                Classes.From(typeof(ChildWindowViewModel), typeof(DialogViewModel),
                             typeof(FavoritesViewModel), typeof(NewUpdateInstalledViewModel),
                             typeof(ToolbarViewModel)).BasedOn<IViewModel>()
                    .Configure(c => c.LifeStyle.Is(Castle.Core.LifestyleType.Transient)));
            factory = container.Resolve<IQBFactory>();
            messageProvider = container.Resolve<IMessageProvider>();
        }

        private List<T> Record<T>()
        {
            var received = new List<T>();
            messageProvider.Register<T>(received.Add);
            return received;
        }

        [Fact]
        public void Favorite_Remove_SendsDelete_WithTheRow()
        {
            var row = new FavoritesModel { Id = 7, Url = "https://app.test/app/invoices", Title = "Invoices" };
            var vm = new FavoritesViewModel(factory, row);
            var sent = Record<FavoritesDBMessage>();

            vm.Remove();

            var msg = Assert.Single(sent);
            Assert.Equal(FavoritesDBMessage.Action.DELETE, msg.actionRequest);
            Assert.Same(row, msg.Model);
        }

        // Toolbar.SaveFavorites renames a stored favorite with a model built from url and title,
        // which has no Id; the row sent to the database must be the stored one.
        [Fact]
        public void Favorite_RenameFromSaveAsPopup_SendsUpdate_WithStoredId()
        {
            var row = new FavoritesModel { Id = 7, Url = "https://app.test/app/invoices", Title = "Invoices" };
            var vm = new FavoritesViewModel(factory, row);
            var sent = Record<FavoritesDBMessage>();

            vm.Update(new FavoritesModel { Url = row.Url, Title = "All invoices" });

            var msg = Assert.Single(sent);
            Assert.Equal(FavoritesDBMessage.Action.UPDATE, msg.actionRequest);
            var stored = Assert.IsType<FavoritesModel>(msg.Model);
            Assert.Equal(7, stored.Id);
            Assert.Equal("All invoices", stored.Title);
            Assert.False(vm.IsDirty);
        }

        [Fact]
        public void Favorite_BlankTitle_IsAnError_AndDisablesSave()
        {
            var vm = new FavoritesViewModel(factory, new FavoritesModel { Url = "https://app.test/app/invoices", Title = "Invoices" });

            vm.FavoritesTitle = "   ";
            Assert.True(vm.HasErrors);
            Assert.NotNull(vm.GetErrors("FavoritesTitle"));
            Assert.False(vm.SaveFavoritesCommand.CanExecute(null));

            var changed = new List<string>();
            vm.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);
            vm.FavoritesTitle = "Open invoices";
            Assert.Equal(new[] { "FavoritesTitle" }, changed);
            Assert.False(vm.HasErrors);
            Assert.True(vm.SaveFavoritesCommand.CanExecute(null));
        }

        // An interactive sign-in: opening a company starts its hydration, and the shell (shown on
        // the LoginMessage) builds its toolbar without waiting for the hydrate reply (here none
        // comes: the sign-in client is signed out); the toolbar must already know the company,
        // list its stored favorites, and let the star save a new one.
        [Fact]
        public void Toolbar_BuiltWhileTheOpenedCompanyHydrates_ListsItsFavorites_AndTheStarSavesOne()
        {
            UserInfo.SetRealmId(null);
            UserInfo.SetUserName("user@app.test");
            UserInfo.realmSelection = new List<UserInfo.RealmDetail> { new UserInfo.RealmDetail("123", "Alpha", "https://app.test/", "") };
            new LoginViewModel(factory, null).RealmSelectionCommand.Execute(null);

            var toolbar = container.Resolve<ToolbarViewModel>();
            Assert.True(SpinWait.SpinUntil(() => toolbar.FavoritesCollection != null, 5000));
            Assert.Equal("Home", Assert.Single(toolbar.FavoritesCollection).FavoritesTitle);

            var saved = Record<FavoritesDBMessage>();
            toolbar.SaveFavorites("https://app.test/app/invoices", "Invoices");
            Assert.True(toolbar.ShowSolidStar);
            Assert.Equal(FavoritesDBMessage.Action.INSERT, Assert.Single(saved).actionRequest);
            var row = Assert.IsType<FavoritesModel>(saved[0].Model);
            Assert.Equal(new[] { "Invoices", "123", "user@app.test" }, new[] { row.Title, row.RealmId, row.UserName });
        }

        // A company opened from the grid whose hydration fails (signed out here).
        [Fact]
        public void Login_FailedRealmSelection_LetsTheUserGoBackOrRetry()
        {
            UserInfo.realmSelection = new List<UserInfo.RealmDetail> { new UserInfo.RealmDetail("123", "Alpha", "https://app.test/", ""), new UserInfo.RealmDetail("456", "Beta", "https://app.test/", "") };
            var login = new LoginViewModel(factory, null);

            login.RealmGridEnabled = false;

            Assert.True(SpinWait.SpinUntil(() => login.BackButtonEnabled, 5000));
            Assert.True(login.OpenCompanyButtonEnabled);
            Assert.False(login.IsAuthenticationInProgress);
        }

        // Read back from the saved configuration: Mono's RefreshSection does not reload the
        // section, as .NET's does for the readers of ConfigurationManager.AppSettings.
        [Fact]
        public void Login_EnvironmentSelection_SwitchesTheBaseUrl()
        {
            var login = new LoginViewModel(factory, null);

            login.EnvSelectedId = "QA";
            var settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            login.EnvSelectedId = "Prod";

            Assert.Equal("https://qa.accounts-app.example", settings["QboBaseUrl"].Value);
            Assert.Equal("QA", settings["QboEnvironment"].Value);
        }

        private class StoredFavorites : IFavoritesService
        {
            public IList<FavoritesModel> GetFavorites(string userName, string realmId)
            {
                return new List<FavoritesModel> { new FavoritesModel { Id = 1, Url = "https://app.test/app/homepage", Title = "Home", RealmId = realmId, UserName = userName } };
            }

            public void InsertFavorite(FavoritesModel favorite) { }

            public void UpdateFavorite(FavoritesModel favorite) { }

            public void DeleteFavorite(FavoritesModel favorite) { }
        }

        [Fact]
        public void UpdateInstalled_UpdateNow_RemindMeLater_Cancel_SendRestartNowOrLater()
        {
            var vm = container.Resolve<NewUpdateInstalledViewModel>();
            var sent = Record<CloseUpdatesDialogMessage>();

            vm.UpdateNowCommand.Execute(null);
            vm.RemindMeLaterCommand.Execute(null);
            vm.CancelCommand.Execute(null);

            Assert.Equal(new[] { "restartnow", "restartlater", "restartlater" }, sent.ConvertAll(m => m.Message.ToString()));
        }

        // For a critical update WindowManager hides the later choice (Show = false).
        [Fact]
        public void UpdateInstalled_CriticalUpdate_CancelRestartsNow()
        {
            var vm = container.Resolve<NewUpdateInstalledViewModel>();
            vm.Show = false;
            var sent = Record<CloseUpdatesDialogMessage>();

            vm.CancelCommand.Execute(null);

            Assert.Equal("restartnow", Assert.Single(sent).Message.ToString());
        }

        [Fact]
        public void AboutBox_Cancel_SendsTheCloseCodeWindowManagerChecks()
        {
            var vm = container.Resolve<DialogViewModel>();
            var sent = Record<AboutQBDialogWindowMessage>();

            vm.CancelCommand.Execute(null);

            Assert.True(QBDMessages.MSGS.CloseAboutQBDialogBox.Equals(Assert.Single(sent).Message));
        }
    }
}
