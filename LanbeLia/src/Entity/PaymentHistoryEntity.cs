/*
 * One payment row of an appointment, linked by ApptId; PrintTool prints Method with Amount, then
 * CreateTime and Status, each on its own line.
 */
namespace LanbeLia.Entity
{
    class PaymentHistoryEntity
    {
        private string apptId;
        private string amount;
        private string method;
        private string createTime;
        private string status;

        public string ApptId { get { return apptId; } set { apptId = value; } }
        public string Amount { get { return amount; } set { amount = value; } }
        public string Method { get { return method; } set { method = value; } }
        public string CreateTime { get { return createTime; } set { createTime = value; } }
        public string Status { get { return status; } set { status = value; } }
    }
}
