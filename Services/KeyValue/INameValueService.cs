/*
 * Contract for named settings: all of a user's settings, one setting by user, realm and name, and
 * single-row insert, update and delete.
 */
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Services.KeyValue
{
    public interface INameValueService
    {
        IEnumerable<NameValue> GetValue(string userName);

        NameValue GetValue(string userName, string realmId, string name);

        void InsertNameValue(NameValue nameValue);

        void UpdateNameValue(NameValue nameValue);

        void DeleteNameValue(NameValue nameValue);
    }
}
