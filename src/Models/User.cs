/*
 * Sign-in data for one user: user name, password, an IxLocation string and an auth token, each a
 * get/set property over a private field.
 */
namespace MobileTime_vNext.Models
{
   public class User
    {
        #region private members
        private string _UserName;
        private string _Password;
        private string _IxLocation;
        /// <summary>
        /// All four fields start null and take whatever the setters give them; nothing in this
        /// class fills, checks or clears them.
        /// </summary>
        private string _AuthToken;
        #endregion

        #region getset methods
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string IxLocation
        {
            get { return _IxLocation; }
            set { _IxLocation = value; }
        }

        public string AuthToken
        {
            get { return _AuthToken; }
            set { _AuthToken = value; }
        }
        #endregion

    }
}
