/*
 * Connection settings loaded from DB.json; when useDB is false the database stays off.
 */
namespace server
{
    public class DBJSON
    {
        public bool useDB { get; set; }
        public string connection { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string schema { get; set; }
    }
}
