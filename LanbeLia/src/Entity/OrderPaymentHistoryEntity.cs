/*
 * One payment row of an order, linked by OrderId; PrintTool prints Method, Amount and CreateTime
 * on one line and Status on the next.
 */
namespace LanbeLia.Entity
{
    class OrderPaymentHistoryEntity
    {
        private string orderId;
        private string amount;
        private string method;
        private string createTime;
        private string status;

        public string OrderId { get { return orderId; } set { orderId = value; } }
        public string Amount { get { return amount; } set { amount = value; } }
        public string Method { get { return method; } set { method = value; } }
        public string CreateTime { get { return createTime; } set { createTime = value; } }
        public string Status { get { return status; } set { status = value; } }
    }
}
