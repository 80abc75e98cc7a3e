/*
 * A plain data record for one company entry, keyed by realm ID and tied to a user name. The
 * parameterless constructor leaves every property at its default. The five-argument constructor
 * fills only the identity, name, URI and status fields.
 */
using System;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    public class Company
    {
        public int Id   { get; set; }
        public string UserName { get; set; }
        public string RealmId { get; set; }
        public string CompanyName { get; set; }
        public string BaseUri { get; set; }
        public string CompanyStatus { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime ModifiedTimestamp { get; set; }
        public int RecordStatus { get; set; }
        public string Sku { get; set; }

        public Company()
        {
        }

        /// <summary>
        /// The parameter named id is stored in RealmId, not Id. Id, both timestamps, RecordStatus
        /// and Sku keep their default values.
        /// </summary>
        public Company(
            string username,
            string id,
            string compName,
            string uri,
            string status) 
        {
            UserName = username;
            RealmId = id;
            CompanyName = compName;
            BaseUri = uri;
            CompanyStatus = status;
        }
    }
}
