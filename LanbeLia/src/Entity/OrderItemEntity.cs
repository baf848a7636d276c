/*
 * One item row of an order, linked by OrderId; every value stays a string, and PrintTool truncates
 * Quantity to a whole number when printing.
 */
namespace LanbeLia.Entity
{
    class OrderItemEntity
    {
        private string orderId;
        private string name;
        private string quantity;
        private string price;
        private string note;

        public string OrderId { get { return orderId; } set { orderId = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Quantity { get { return quantity; } set { quantity = value; } }
        public string Price { get { return price; } set { price = value; } }
        public string Note { get { return note; } set { note = value; } }
    }
}
