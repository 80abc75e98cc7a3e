/*
 * Exercises the favorites, name-value and company services end to end by resolving them from a
 * Windsor container, with the DAL and generic repository wired beneath them over a real copy of
 * the data template file. Each test builds its own container and database copy, so rows never
 * carry over between tests. The checks cover three things: lookups are scoped by user and realm,
 * updates change the stored rows, and deletes act on the objects that the inserts took.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Intuit.FenriVex.QBOWinClient.DAL;
using Intuit.FenriVex.QBOWinClient.DAL.Repository;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Services.Companies;
using Intuit.FenriVex.QBOWinClient.Services.Favorites;
using Intuit.FenriVex.QBOWinClient.Services.KeyValue;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QBOWinClient.Tests
{
    public class ServicesTests
    {
        // The services, DAL and repositories registered as Bootstrapper.InitContainer does, on a
        // fresh copy of the shipped DataTemplate.qb.
        static WindsorContainer NewContainer()
        {
            // A new temporary folder per call leaves the shipped template untouched, and File.Copy
            // throws if the template is missing from the output folder.
            string dbFile = Path.Combine(TestUtil.NewTempDir(), "Data.qb");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataTemplate.qb"), dbFile);
            // The anonymous object in DependsOn hands this value to the QbContext constructor
            // parameter with the same name, so renaming either side breaks resolution.
            string connectionString = string.Format("DataSource={0}", dbFile);

            var container = new WindsorContainer();
            container.Register(
                Component.For<IFavoritesService>().ImplementedBy<FavoritesService>().LifeStyle.Singleton,
                Component.For<INameValueService>().ImplementedBy<NameValueService>().LifeStyle.Singleton,
                Component.For<ICompanyService>().ImplementedBy<CompanyService>().LifeStyle.Singleton,
                Component.For<IDbContext>()
                    .ImplementedBy<QbContext>()
                    .DependsOn(new { connectionString = connectionString })
                    .LifeStyle.Singleton,
                Component.For(typeof (IRepository<>))
                    .ImplementedBy(typeof (Repository<>))
                    .LifeStyle.Singleton);
            return container;
        }

        [Fact]
        public void Favorites_AreAddedRenamedRemovedAndListedPerUserAndCompany()
        {
            var favorites = NewContainer().Resolve<IFavoritesService>();
            var home = new FavoritesModel { Title = "Home", Url = "/app/homepage", UserName = "ann", RealmId = "111" };
            var bills = new FavoritesModel { Title = "Bills", Url = "/app/bills", UserName = "ann", RealmId = "111" };
            favorites.InsertFavorite(home);
            favorites.InsertFavorite(bills);
            // A favorite for another realm of the same user shows that GetFavorites filters by
            // realm as well as by user.
            favorites.InsertFavorite(new FavoritesModel { Title = "Other", Url = "/app/other", UserName = "ann", RealmId = "222" });

            bills.Title = "Supplier bills";
            favorites.UpdateFavorite(bills);
            // Rename and delete act on the very objects inserted above, and the list below shows
            // that the rename kept the Url and the delete removed only Home.
            favorites.DeleteFavorite(home);

            var listed = favorites.GetFavorites("ann", "111");
            Assert.Equal(new[] { "Supplier bills" }, listed.Select(f => f.Title));
            Assert.Equal("/app/bills", listed[0].Url);
            Assert.Equal(new[] { "Other" }, favorites.GetFavorites("ann", "222").Select(f => f.Title));
        }

        [Fact]
        public void NameValues_AreInsertedReadUpdatedAndDeleted()
        {
            var settings = NewContainer().Resolve<INameValueService>();
            var userName = new NameValue { UserName = "SYSUSER", RealmId = "SYSREALMID", Name = "UserName", Value = "ann" };
            settings.InsertNameValue(userName);
            settings.InsertNameValue(new NameValue { UserName = "SYSUSER", RealmId = "SYSREALMID", Name = "QBOVersion", Value = "1.2" });
            // A row with the same name and realm under another user, which the per-user lookup
            // below must leave out.
            settings.InsertNameValue(new NameValue { UserName = "bob", RealmId = "SYSREALMID", Name = "UserName", Value = "bob" });

            // OrderBy makes the check independent of the order in which the rows come back.
            Assert.Equal(new[] { "QBOVersion", "UserName" }, settings.GetValue("SYSUSER").Select(v => v.Name).OrderBy(n => n));
            Assert.Equal("ann", settings.GetValue("SYSUSER", "SYSREALMID", "UserName").Value);

            userName.Value = "carl";
            settings.UpdateNameValue(userName);
            Assert.Equal("carl", settings.GetValue("SYSUSER", "SYSREALMID", "UserName").Value);

            // WindowManager inserts a setting when this lookup gives null.
            settings.DeleteNameValue(settings.GetValue("SYSUSER", "SYSREALMID", "UserName"));
            Assert.Null(settings.GetValue("SYSUSER", "SYSREALMID", "UserName"));
            // Single shows that the delete removed only SYSUSER's UserName row and left QBOVersion
            // in place.
            Assert.Equal("1.2", settings.GetValue("SYSUSER").Single().Value);
        }

        [Fact]
        public void Companies_AreStoredListedAndDeletedPerUser()
        {
            var companies = NewContainer().Resolve<ICompanyService>();
            var first = new Company("ann", "111", "Ann's Bakery", "https://localhost/", "ACTIVE");
            companies.InsertCompany(first);
            companies.InsertCompany(new Company("ann", "222", "Ann's Cafe", "https://localhost/", "ACTIVE"));
            companies.InsertCompany(new Company("bob", "333", "Bob's Garage", "https://localhost/", "ACTIVE"));

            Assert.Equal(new[] { "111", "222" }, companies.GetCompanyDetailsForUser("ann").Select(c => c.RealmId).OrderBy(r => r));
            Assert.Equal("Bob's Garage", companies.GetCompanyDetailsForUser("bob").Single().CompanyName);

            // WindowManager deletes the objects it inserted, so the insert must give them their key.
            companies.DeleteCompany(first);
            // Only realm 222 remains for ann, so the delete matched the first company by its key
            // rather than removing all of ann's rows.
            Assert.Equal("222", companies.GetCompanyDetailsForUser("ann").Single().RealmId);
        }
    }
}
