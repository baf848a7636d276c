/*
 * Holds one appointment as received from the web service, with every value kept as the raw string
 * from its JSON row. QueryAppointmentsFromWS fills its item and payment lists by ApptId, and
 * CreateTime and ApptStartTime are parsed with DateTime.Parse only where BookingService and
 * PrintTool use them.
 */
using System.Collections.Generic;
using LanbeLia.Entity;

namespace LanbeLia.Entity
{
    class ApptEntity
    {
        private string apptId;
        private string apptShortId;
        private string branchName;
        private string customerName;
        private string customerPhone;
        private string apptStartTime;
        private string createTime;
        private string isConfirmed;
        private string apptEndTime;
        private string apptSource;
        private string numOfPeople;
        private string note;

        public string ApptId { get { return apptId; } set { apptId = value; } }
        public string ApptShortId { get { return apptShortId; } set { apptShortId = value; } }
        public string BranchName { get { return branchName; } set { branchName = value; } }
        public string CustomerName { get { return customerName; } set { customerName = value; } }
        public string CustomerPhone { get { return customerPhone; } set { customerPhone = value; } }
        public string ApptStartTime { get { return apptStartTime; } set { apptStartTime = value; } }
        public string CreateTime { get { return createTime; } set { createTime = value; } }
        public string IsConfirmed { get { return isConfirmed; } set { isConfirmed = value; } }
        public string ApptEndTime { get { return apptEndTime; } set { apptEndTime = value; } }
        public string ApptSource { get { return apptSource; } set { apptSource = value; } }
        public string NumOfPeople { get { return numOfPeople; } set { numOfPeople = value; } }
        public string Note { get { return note; } set { note = value; } }

        internal List<ItemEntity> Items { get; set; }
        internal List<PaymentHistoryEntity> PaymentHistories { get; set; }

        /// <summary>
        /// Both lists start empty so the query code can add rows without null checks; an
        /// appointment with no rows prints empty sections.
        /// </summary>
        public ApptEntity() {
            Items = new List<ItemEntity>();
            PaymentHistories = new List<PaymentHistoryEntity>();
        }
    }    
}
