/*
 * Plain data holder for one job: an integer ID, a short description, and double figures for bid
 * amount, actual cost and hours to completion, each a get/set property over its own private field.
 */
namespace MobileTime_vNext.Models
{
    public class Job
    {
        #region private members
        /// <summary>
        /// The properties read and write these fields directly with no checks, so any value,
        /// including a negative or NaN double, is stored unchanged.
        /// </summary>
        private int _ID;
        private string _ShortDescription;
        private double _BidAmount;
        private double _ActualCost;
        private double _HoursToCompletion;
        #endregion

        #region getset methods

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string ShortDescription
        {
            get { return _ShortDescription; }
            set { _ShortDescription = value; }

        }
        public double BidAmount
        {
            get { return _BidAmount; }
            set { _BidAmount = value; }

        }
        public double ActualCost
        {
            get { return _ActualCost; }
            set { _ActualCost = value; }
        }

        public double HoursToCompletion
        {
            get { return _HoursToCompletion; }
            set { _HoursToCompletion = value; }
        }
        #endregion
    }
}
