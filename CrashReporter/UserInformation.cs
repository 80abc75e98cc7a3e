using System;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Class for capturing the user info.
    /// </summary>
    internal class UserInformation : Information
    {
        private string UserEMail { get; set; }
        private string UserComments { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class.
        /// Customer Data will be collected on this object.
        /// </summary>
        /// <param name="userEMail">The user e-mail.</param>
        /// <param name="userComments">The user comments.</param>
        public UserInformation(string userEMail, string userComments)
        {
            // The userEMail argument is ignored; the value comes from the signed-in user name,
            // which can be null.
            this.UserEMail = Intuit.FenriVex.BizLogic.Authentication.UserInfo.GetUserName();
            this.UserComments = userComments;
        }

        /// <summary>
        /// Generates this instance's User Data.
        /// </summary>
        /// <returns></returns>
        public override Data Generate()
        {
            UserData usrData = new UserData();
            try
            {
                // Plain assignments, so the catch here never fires.
                usrData.UserEMail = this.UserEMail;
                usrData.UserComments = this.UserComments;
            }
            catch (Exception)
            {                 
            }

            return usrData;
        }
    }
}
