/*
 * JSON model of vehicle classes: VehicleClasses holds a list of classes, each with a Class name
 * and a Vehicles list of Type and Price entries. The lower-case properties map to these
 * capitalized keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace server
{
    public class VehicleJson
    {
        [JsonProperty("VehicleClasses")]
        public List<VehicleClasses> vehicleClasses { get; set; }
    }
    public class VehicleClasses
    {
        [JsonProperty("Class")]
        public string classname { get; set; }
        [JsonProperty("Vehicles")]
        public List<Vehicles> vehicles { get; set; }
    }

    public class Vehicles
    {
        [JsonProperty("Type")]
        public string type { get; set; }
        [JsonProperty("Price")]
        public float price { get; set; }
    }
}
