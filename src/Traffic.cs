/*
 * Traffic settings held by the server and sent to clients. Each JsonProperty name equals its
 * property name, so serialized keys match the C# names, and the values start as zero and false.
 */
using Newtonsoft.Json;

namespace server
{
    public class Traffic
    {
        [JsonProperty("TrafficMultiplier")]
        public float TrafficMultiplier { get; set;}
        [JsonProperty("PedDensity")]
        public float PedDensity { get; set;}
        [JsonProperty("RandomVehicles")]
        public float RandomVehicles { get; set;}
        [JsonProperty("ParkedVehicles")]
        public float ParkedVehicles { get; set;}
        [JsonProperty("Trains")]
        public bool Trains { get; set;}
        [JsonProperty("Boats")]
        public bool Boats { get; set;}
        [JsonProperty("CarbageTrucks")]
        public bool CarbageTrucks { get; set;}
    }
}
