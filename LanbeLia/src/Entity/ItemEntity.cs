/*
 * One item row of an appointment, linked by ApptId; PrintTool parses Quantity as a double and
 * truncates it.
 */
namespace LanbeLia.Entity
{
    class ItemEntity
    {
        private string apptId;
        private string name;
        private string quantity;
        private string requiredStuff;

        public string ApptId { get { return apptId; } set { apptId = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Quantity { get { return quantity; } set { quantity = value; } }
        public string RequiredStuff { get { return requiredStuff; } set { requiredStuff = value; } }
    }
}
