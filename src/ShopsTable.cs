/*
 * In-memory copy of one shops row, as read by GetShops and passed to EditShop.
 */
using CitizenFX.Core;

namespace server
{
    class ShopsTable
    {
        public int shopID { get; set; }
        public string shopType { get; set; }
        public Vector3 shopPosition { get; set; }
        public Vector3 shopSpawn { get; set; }
        public string timestamp { get; set; }
    }
}
