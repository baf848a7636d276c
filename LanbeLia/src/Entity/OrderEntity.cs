/*
 * Holds one order as raw strings from its JSON row, plus the item and payment lists that
 * QueryOrdersFromWS fills by Id.
 */
using System.Collections.Generic;
using LanbeLia.Entity;

namespace LanbeLia.Entity
{
    class OrderEntity
    {
        private string id;
        private string shortId;
        private string orderNumber;
        /// <summary>
        /// Printed padded with zeros to three characters, so "7" becomes "007" and "1234" stays as
        /// it is.
        /// </summary>
        private string dailyNumber;
        private string branchName;
        private string customerName;
        private string createTime;
        /// <summary>
        /// PrintTool prints "Paid" only when this equals "1"; any other value, including null,
        /// prints "Pending".
        /// </summary>
        private string isPaid;
        private string price;
        private string totalPrice;
        private string paymentMethod;
        private string note;
        private string phone;
        private string source;

        public string Id { get { return id; } set { id = value; } }
        public string ShortId { get { return shortId; } set { shortId = value; } }
        public string OrderNumber { get { return orderNumber; } set { orderNumber = value; } }
        public string DailyNumber { get { return dailyNumber; } set { dailyNumber = value; } }
        public string BranchName { get { return branchName; } set { branchName = value; } }
        public string CustomerName { get { return customerName; } set { customerName = value; } }
        /// <summary>
        /// Parsed with DateTime.Parse both to find the latest order in a batch and for the printed
        /// create time.
        /// </summary>
        public string CreateTime { get { return createTime; } set { createTime = value; } }
        public string IsPaid { get { return isPaid; } set { isPaid = value; } }
        public string Price { get { return price; } set { price = value; } }
        public string TotalPrice { get { return totalPrice; } set { totalPrice = value; } }
        public string PaymentMethod { get { return paymentMethod; } set { paymentMethod = value; } }
        public string Note { get { return note; } set { note = value; } }
        public string Phone { get { return phone; } set { phone = value; } }
        public string Source { get { return source; } set { source = value; } }

        internal List<OrderItemEntity> Items { get; set; }
        internal List<OrderPaymentHistoryEntity> PaymentHistories { get; set; }

        /// <summary>
        /// The lists start empty so item and payment rows can be added directly, and an order with
        /// none still prints its section headers.
        /// </summary>
        public OrderEntity()
        {
            Items = new List<OrderItemEntity>();
            PaymentHistories = new List<OrderPaymentHistoryEntity>();
        }
    }    
}
