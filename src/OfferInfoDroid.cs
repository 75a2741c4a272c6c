using System;

namespace ValraLor.Droid
{
    /// <summary>
    /// A prize (Name, Address, Expiration, Ammount, Picked, StateString) or an offer of a store
    /// (Title, EndingDate, Description); ImageURL serves both.
    /// </summary>
    public class OfferInfoDroid
    {
        private string name;
        private string address;
        private string ammount;
        private string stateString;
        private string imageURL;
        private string title;
        private string endingDate;
        private string description;
        private DateTime expiration;
        private DateTime picked;
        private DateTime datesEstimated;

        public string Name { get => name; set => name = value; }
        public string Address { get => address; set => address = value; }
        public string Ammount { get => ammount; set => ammount = value; }
        public string StateString { get => stateString; set => stateString = value; }
        public string ImageURL { get => imageURL; set => imageURL = value; }
        public string Title { get => title; set => title = value; }
        public string EndingDate { get => endingDate; set => endingDate = value; }
        public string Description { get => description; set => description = value; }
        public DateTime Expiration { get => expiration; set => expiration = value; }
        public DateTime Picked { get => picked; set => picked = value; }
        public DateTime DatesEstimated { get => datesEstimated; }

        /// <summary>
        /// Sets DatesEstimated to today, the date the prize's state is judged at.
        /// </summary>
        public void SetDatesEstimated() { datesEstimated = DateTime.Today; }
    }
}
