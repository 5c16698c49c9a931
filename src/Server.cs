/*
 * Runs the server side of the resource. On start it reads DB.json from the resource folder and
 * either prepares the database or writes a default settings file, then it answers client events.
 * Player money and admin flags live in the players table, keyed by the license identifier, and
 * shops live in the shops table. Traffic settings are kept only in memory, in one Traffic object
 * shared by all players. Handlers read the database fresh on each call rather than caching rows.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace server
{
    public class Server : BaseScript
    {
        private SaveLoad saveload = new SaveLoad();

        private string DBFile = "DB.json";
        private string path = "";
        /// <summary>
        /// Cash given to a new player; LoadPlayerData sends the same figure so the client matches
        /// the row AddPlayer writes.
        /// </summary>
        private float startingMoney = 5000f;
        private Traffic traffic = new Traffic();

        public Server()
        {
            path = API.GetResourcePath(API.GetCurrentResourceName());

            DBJSON db = saveload.LoadDBJSONData(path, DBFile);

            // A null result or useDB false falls to the else branch, which rewrites DB.json with
            // defaults even when a file already existed.
            if (db != null && db.useDB)
            {
                InitializeDB(db);
            }
            else
            {
                db = new DBJSON()
                {
                    useDB = false,
                    connection = "127.0.0.1",
                    username = "root",
                    password = "",
                    schema = "fivem"
                };
                saveload.SaveData(path, DBFile, db);
                Debug.WriteLine("Database file created, edit file and restart server.");
            }
        }

        /// <summary>
        /// Initialize must come first because it creates the shared connection the table methods
        /// use. The delays space out the steps without blocking the constructor, since this async
        /// void method returns to its caller at the first await.
        /// </summary>
        public async void InitializeDB(DBJSON db)
        {
            DBConnector.Initialize(db.connection, db.username, db.password, db.schema);

            await Delay(100);

            DBConnector.CreatePlayersTable();

            await Delay(100);

            DBConnector.CreateShopsTable();

            Debug.WriteLine("Database ready!");
        }

        // returns player money
        [EventHandler("Server:GetData")]
        public void LoadPlayerData([FromSource] Player player)
        {
            PlayersTable playerTable = DBConnector.GetPlayerData(GetPlayerIdentifier(player));

            // An unknown player comes back with playerID null, so a row is inserted and the client
            // gets admin false, bank 0 and the starting cash.
            if (playerTable.playerID == "" || playerTable.playerID == null)
            {
                AddPlayer(player);
                TriggerClientEvent(player, "Client:LoadData", false, 0, startingMoney);
            }
            else
            {
                TriggerClientEvent(player, "Client:LoadData", playerTable.isAdmin, playerTable.bank, playerTable.cash);
            }
        }

        // add new player with starting money
        public void AddPlayer(Player player)
        {
            PlayersTable playerTable = new PlayersTable()
            {
                playerID = GetPlayerIdentifier(player),
                isAdmin = false,
                bank = 0,
                cash = startingMoney
            };

            DBConnector.Insert(playerTable);
        }

        // returns player identifier
        private string GetPlayerIdentifier(Player player)
        {
            // Takes the text after the first colon of an identifier containing license:, so
            // license:abc123 gives abc123. With several matches the last one wins, and with none
            // the result is empty.
            string identifier = "";
            player.Identifiers.ToList().ForEach(i =>
            {
                if (i.Contains("license:"))
                {
                    identifier = i.Split(':')[1];
                }
            });

            return identifier;
        }

        // updates player money
        // adds money to select resource, use negative values to remove
        // only bank or only cash with same function
        [EventHandler("Server:EditMoney")]
        public void EditMoney([FromSource] Player player, float bank, float cash)
        {
            // The arguments are deltas added to the stored totals: a stored bank of 1000 with bank
            // -200 and cash 0 leaves bank at 800 and cash unchanged.
            PlayersTable playerTable = DBConnector.GetPlayerData(GetPlayerIdentifier(player));

            playerTable.bank += bank;
            playerTable.cash += cash;

            DBConnector.Edit(playerTable);
        }

        [EventHandler("Server:AddShop")]
        public void AddShop([FromSource] Player player, string type, Vector3 position)
        {
            // Only players whose stored row has isadmin set may add shops or spawn points.
            if (!DBConnector.GetPlayerData(GetPlayerIdentifier(player)).isAdmin)
                return;

            List<ShopsTable> shopList = DBConnector.GetShops();

            Delay(100);

            // The new shop ID is the current shop count, so three existing shops give ID 3.
            int id = shopList.Count;

            List<string> types = new List<string> { "repairshop", "cardealer" };


            if (types.Contains(type))
            {
                // Shop types get a zero spawn vector until a later spawn request sets one.
                DBConnector.InsertShop(id, type, position, new Vector3());
            }
                       
            else if (type == "spawn")
            {
                // A spawn request stores the given position as the spawn point of every shop
                // closer than 100 units, keeping each shop's ID, position and type.
                List<ShopsTable> shopsList = DBConnector.GetShops();

                foreach(ShopsTable shop in shopsList)
                {                  
                    if (Vector3.Distance(position, shop.shopPosition) < 100)
                    {
                        ShopsTable shopTable = new ShopsTable()
                        {
                            shopID = shop.shopID,
                            shopPosition = shop.shopPosition,
                            shopSpawn = position,
                            shopType = shop.shopType,
                        };
                        DBConnector.EditShop(shopTable, shop.shopID);
                    }
                        
                }
            }
            // After any request, including one with an unrecognized type, the full shop list is
            // resent to all clients.
            GetShops(player, true);
        }

        /// <summary>
        /// Sends one Client:GetShops event per shop: to every client when triggerforall is true,
        /// otherwise only to the requester.
        /// </summary>
        [EventHandler("Server:GetShops")]
        public void GetShops([FromSource] Player player, bool triggerforall = false)
        {
            List<ShopsTable> shops = DBConnector.GetShops();
            foreach(ShopsTable shopsTable in shops)
            {
                if (triggerforall)
                {
                    TriggerClientEvent("Client:GetShops", shopsTable.shopID, shopsTable.shopType, shopsTable.shopPosition, shopsTable.shopSpawn);
                }
                else
                {
                    TriggerClientEvent(player, "Client:GetShops", shopsTable.shopID, shopsTable.shopType, shopsTable.shopPosition, shopsTable.shopSpawn);
                }
            }
        }

        /// <summary>
        /// Sends the shared traffic settings to every client by default, or only to the requester
        /// when shareforall is false; the fields stay zero and false until SetTraffic runs.
        /// </summary>
        [EventHandler("Server:GetTraffic")]
        public void GetTraffic([FromSource] Player player, bool shareforall = true)
        {
            if (shareforall)
            {
                TriggerClientEvent("Client:GetTraffic", traffic.TrafficMultiplier, traffic.PedDensity, traffic.RandomVehicles, traffic.ParkedVehicles, traffic.Trains, traffic.Boats, traffic.CarbageTrucks);
            }
            else
            {
                TriggerClientEvent(player, "Client:GetTraffic", traffic.TrafficMultiplier, traffic.PedDensity, traffic.RandomVehicles, traffic.ParkedVehicles, traffic.Trains, traffic.Boats, traffic.CarbageTrucks);
            }
        }

        /// <summary>
        /// Overwrites the shared traffic settings for all players, and clients see them only on
        /// their next GetTraffic request.
        /// </summary>
        [EventHandler("Server:SetTraffic")]
        public void SetTraffic(float TrafficMultiplier, float PedDensity, float RandomVehicles, float ParkedVehicles, bool Trains, bool Boats, bool CarbageTrucks)
        {
            traffic.Boats = Boats;
            traffic.CarbageTrucks = CarbageTrucks;
            traffic.ParkedVehicles = ParkedVehicles;
            traffic.PedDensity = PedDensity;
            traffic.RandomVehicles = RandomVehicles;
            traffic.TrafficMultiplier = TrafficMultiplier;
            traffic.Trains = Trains;
        }
    }
}
