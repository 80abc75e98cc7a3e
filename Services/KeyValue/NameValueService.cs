/*
 * Thin layer over the NameValue repository: reads settings by user alone or by user, realm and
 * name, and forwards writes unchanged.
 */
using Intuit.FenriVex.QBOWinClient.DAL.Repository;
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;
using System.Linq;

namespace Intuit.FenriVex.QBOWinClient.Services.KeyValue
{
    /// <summary>
    /// Named settings stored per user and realm.
    /// </summary>
    public class NameValueService : INameValueService
    {
        private readonly IRepository<NameValue> repository;

        public NameValueService(IRepository<NameValue> repository)
        {
            this.repository = repository;
        }

        public IEnumerable<NameValue> GetValue(string userName)
        {
            // Filters on UserName alone, so settings of every realm for that user are returned.
            return repository.Find(new { UserName = userName });
        }

        /// <summary>
        /// Null when no such setting is stored.
        /// </summary>
        public NameValue GetValue(string userName, string realmId, string name)
        {
            // When several rows share user, realm and name, the first row the database returns
            // wins.
            return repository.Find(new { UserName = userName, RealmId = realmId, Name = name }).FirstOrDefault();
        }

        public void InsertNameValue(NameValue nameValue)
        {
            // Insert sets nameValue.Id, so the same object can later be updated or deleted.
            repository.Insert(nameValue);
        }

        public void UpdateNameValue(NameValue nameValue)
        {
            repository.Update(nameValue);
        }

        public void DeleteNameValue(NameValue nameValue)
        {
            repository.Delete(nameValue);
        }
    }
}
