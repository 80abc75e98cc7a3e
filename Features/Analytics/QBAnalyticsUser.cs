using System;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{
    /// <summary>
    /// This class is a singleton to keep track of the logged in user 
    /// during the lifetime of the session.
    /// Variables are set during login.
    /// </summary>
    public class QBAnalyticsUser
    {
        //Private Variables
        private static QBAnalyticsUser _instance = null;
        /// <summary>
        /// Guards lazy creation of the single instance across threads.
        /// </summary>
        private static readonly object _padlock = new object();
        private string _loginUserId = null;    // Part of Spec, but not used in Analytics events
        private string _realmId = null;        // company id
        private string _userId = null;
        private string _companyName = null;

        public string LoginUserId
        {
            get
            {
                return _loginUserId;
            }
            set
            {
                _loginUserId = value;
            }
        }

        public string RealmId
        {
            get
            {
                return _realmId;
            }

            set
            {
                _realmId = value;
            }
        }

        public string UserId
        {
            get
            {
                return _userId;
            }

            set
            {
                _userId = value;
            }
        }

        public string CompanyName
        {
            get
            {
                return _companyName;
            }

            set
            {
                _companyName = value;
            }
        }

        /// <summary>
        /// Lazily created under the lock, so concurrent first calls get the same object.
        /// </summary>
        public static QBAnalyticsUser Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new QBAnalyticsUser();
                    }
                    return _instance;
                }
            }
        }

        //Public Methods

        public Dictionary<string, object> GetDictionary()
        {
            Dictionary<string, object> dictUser = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(_userId))
            {
                // Lower-cases the stored value itself, not just the copy sent, so later reads of
                // UserId also see lower case.
                _userId = _userId.ToLower();                // changed to lower to support consistent user id
                dictUser.Add(QBDAnalyticsEvent.SEGMENT_USER_ID_KEY, _userId);
            }

            // The realm id is sent under two keys, realmId and company_id, with the same value.
            // Both keys are left out when it is empty.
            if (!string.IsNullOrEmpty(_realmId))
            {
                dictUser.Add(QBDAnalyticsEvent.SEGMENT_REALM_ID_KEY, _realmId);
                dictUser.Add(QBDAnalyticsEvent.SEGMENT_COMPANY_ID_KEY, _realmId);
            }

            return dictUser;
        }
    }
}
