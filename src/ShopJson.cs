/*
 * JSON model of a list stored under the key shops; each entry holds a type, a position and a spawn
 * key mapped to SpawnPosition.
 */
using CitizenFX.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace server
{
    public class ShopJson
    {
        [JsonProperty("shops")]
        public List<Shop> shops { get; set;}
    }
    public class Shop
    {
        [JsonProperty("type")]
        public string type { get; set; }
        [JsonProperty("position")]
        public Vector3 position { get; set; }
        [JsonProperty("spawn")]
        public Vector3 SpawnPosition { get; set; }
    }
}
