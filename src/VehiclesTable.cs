/*
 * Row shapes for vehicles on sale at a shop, keyed by ShopID, and for vehicles owned by each
 * player.
 */
namespace server
{
    class VehiclesOnSaleTable
    {
        public string type { get; set; }
        public float price { get; set; }
        public int ShopID { get; set; }
    }

    class OwnedVehiclesTable
    {
        public string playerID { get; set; }
        public string type { get;set; }
    }
}
