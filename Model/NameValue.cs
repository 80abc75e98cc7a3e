/*
 * A data record holding one named value for a user and realm, with creation and modification
 * timestamps and a record status.
 */
using System;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    public class NameValue
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string RealmId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime ModifiedTimestamp { get; set; }
        public int RecordStatus { get; set; }
    }
}
