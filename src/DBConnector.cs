/*
 * Wraps one static MySQL connection for the server's players and shops tables. Initialize builds
 * the connection from the settings and test-opens it. The Create methods add a table when their
 * check reads no rows, and the Insert, Edit and Get methods write or read rows through
 * parameterized commands. Every data method opens the shared connection itself and closes it
 * before returning, so Initialize must run first and calls are made one after another rather than
 * overlapping. Insert methods log and swallow failures, while Edit and Get methods close the
 * connection and let the exception reach the caller.
 */
using CitizenFX.Core;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using CitizenFX.Core.Native;

namespace server
{
    class DBConnector : BaseScript
    {
        /// <summary>
        /// Table names are concatenated into every SQL string because identifiers cannot be bound
        /// as parameters; only column values go through the @ parameters below.
        /// </summary>
        static string playersTable = "players";
        static string shopTable = "shops";
        /// <summary>
        /// Shared by every method and null until Initialize runs, so any other method called
        /// earlier fails on it.
        /// </summary>
        static MySqlConnection dbconnection;

        /// <summary>
        /// Builds the connection string from the four settings, opens once to log success or
        /// failure, then closes again; later methods reopen this same object on each call. An
        /// unreachable server makes Open throw, and nothing here catches it.
        /// </summary>
        public static void Initialize(string connection, string user, string password, string schema)
        {
            MySqlConnectionStringBuilder mySqlConnectionString = new MySqlConnectionStringBuilder();

            mySqlConnectionString.Server = connection;
            mySqlConnectionString.UserID = user;
            mySqlConnectionString.Password = password;
            mySqlConnectionString.Database = schema;

            string connectionString = mySqlConnectionString.ToString();

            dbconnection = new MySqlConnection(connectionString);

            dbconnection.Open();
            if (dbconnection.State == System.Data.ConnectionState.Open)
                Debug.WriteLine("Database connected");
            else
                Debug.WriteLine("Database connection failed");
            // Closed right after the test so each later method can open it without finding it
            // already open.
            dbconnection.Close();
        }

        /// <summary>
        /// Adds one player row and leaves fromdate to its column default. A failure in any step is
        /// logged and swallowed, and the return value is always null, so callers cannot tell
        /// whether the row was written.
        /// </summary>
        public static MySqlConnection Insert(PlayersTable player)
        {
                try
                {
                    string insert = string.Format(
                    "INSERT INTO {0} (userID, isadmin, bank, cash) " +
                    "VALUES (@userID, @isadmin, @bank, @cash)", 
                    playersTable);

                    MySqlCommand command = new MySqlCommand(insert, dbconnection);
                    command.Parameters.AddWithValue("@userID", player.playerID);
                    command.Parameters.AddWithValue("@isadmin", player.isAdmin);
                    command.Parameters.AddWithValue("@bank", player.bank);
                    command.Parameters.AddWithValue("@cash", player.cash);

                    // Opened inside try, after the command is built, so the finally below closes
                    // it even when the insert fails.
                    dbconnection.Open();
                    command.ExecuteNonQuery();

                    Debug.WriteLine(string.Format("Inserted to table {0}: id: {1}, admin: {2}, bank: {3}, cash: {4}", playersTable, player.playerID, player.isAdmin, player.bank, player.cash));
                }
                catch
                {
                    Debug.WriteLine("error during Inset into " + playersTable + " table");
                }
                finally
                {
                    dbconnection.Close();
                }

                return null;         
        }

        /// <summary>
        /// Adds one shop row, storing position and spawn as six separate float columns; errors are
        /// logged and swallowed as in Insert, and null is always returned.
        /// </summary>
        public static MySqlConnection InsertShop(int id, string type, Vector3 position, Vector3 spawn)
        {
            try
            {
                string insert = "INSERT INTO " + shopTable +
                                  " (shopID, shoptype, positionX, positionY, positionZ, spawnX, spawnY, spawnZ) " +
                "VALUES " + 
                "(@shopID, @shoptype, @positionX, @positionY, @positionZ, @spawnX, @spawnY, @spawnZ)";

                MySqlCommand command = new MySqlCommand(insert, dbconnection);
                command.Parameters.AddWithValue("@shopID", id);
                command.Parameters.AddWithValue("@shoptype", type);
                command.Parameters.AddWithValue("@positionX", position.X);
                command.Parameters.AddWithValue("@positionY", position.Y);
                command.Parameters.AddWithValue("@positionZ", position.Z);
                command.Parameters.AddWithValue("@spawnX", spawn.X);
                command.Parameters.AddWithValue("@spawnY", spawn.Y);
                command.Parameters.AddWithValue("@spawnZ", spawn.Z);
                dbconnection.Open();
                command.ExecuteNonQuery();

                Debug.WriteLine(string.Format("Inserted to table {0}: type: {1}, position: {2}, spawn: {3}", shopTable, type, position, spawn));
            }
            catch
            {
                Debug.WriteLine("error during Inset into " + shopTable + " table");
            }
            finally
            {
                dbconnection.Close();
            }

            return null;
        }

        /// <summary>
        /// Overwrites the admin flag, bank and cash of every row whose userID matches; if none
        /// matches, nothing changes and no error is raised. Exceptions propagate after the finally
        /// closes the connection.
        /// </summary>
        public static MySqlConnection Edit(PlayersTable player)
        {
            string update = string.Format(
                "update {0} set isadmin = @isadmin, bank = @bank, cash = @cash where userID = @userID",
                playersTable
                );

            MySqlCommand command = new MySqlCommand(update, dbconnection);
            command.Parameters.AddWithValue("@isadmin", player.isAdmin);
            command.Parameters.AddWithValue("@bank", player.bank);
            command.Parameters.AddWithValue("@cash", player.cash);
            command.Parameters.AddWithValue("@userID", player.playerID);
            try
            {
                dbconnection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                dbconnection.Close();
            }

            return null;
        }

        /// <summary>
        /// Rewrites the type, position and spawn of the shop whose shopID equals id; the id
        /// argument selects the row, not table.shopID.
        /// </summary>
        public static MySqlConnection EditShop(ShopsTable table, int id)
        {
            string update =
                "update " + shopTable + " set shoptype = @shoptype, " +
                "positionX = @positionX, " +
                "positionY = @positionY, " +
                "positionZ = @positionZ, " +

                "spawnX = @spawnX, " +
                "spawnY = @spawnY, " +
                "spawnZ = @spawnZ " +

                "where shopID = @shopID";
            MySqlCommand command = new MySqlCommand(update, dbconnection);
            command.Parameters.AddWithValue("@shoptype", table.shopType);
            command.Parameters.AddWithValue("@positionX", table.shopPosition.X);
            command.Parameters.AddWithValue("@positionY", table.shopPosition.Y);
            command.Parameters.AddWithValue("@positionZ", table.shopPosition.Z);
            command.Parameters.AddWithValue("@spawnX", table.shopSpawn.X);
            command.Parameters.AddWithValue("@spawnY", table.shopSpawn.Y);
            command.Parameters.AddWithValue("@spawnZ", table.shopSpawn.Z);
            command.Parameters.AddWithValue("@shopID", id);
            try
            {
                dbconnection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                dbconnection.Close();
            }
            return null;
        }

        /// <summary>
        /// Reads the player's row by userID. With no match the default-constructed object comes
        /// back with playerID null, which the caller uses to detect a new player; with several
        /// matches the last row read wins.
        /// </summary>
        public static PlayersTable GetPlayerData(string playerID)
        {
            PlayersTable player = new PlayersTable();

            string select = "select * from " + playersTable + " where userID = @userID";
            MySqlCommand command = new MySqlCommand(select, dbconnection);
            command.Parameters.AddWithValue("@userID", playerID);

           try
           {
               dbconnection.Open();
               MySqlDataReader reader = command.ExecuteReader();

               // The casts throw InvalidCastException if a value read has another type, such as a
               // NULL column; the exception reaches the caller after the finally closes the
               // connection.
               while (reader.Read())
                       player = new PlayersTable()
                       {
                           playerID = reader["userID"].ToString(),
                           isAdmin = (bool)reader["isadmin"],
                           bank = (float)reader["bank"],
                           cash = (float)reader["cash"],
                           timestamp = reader["fromdate"].ToString()
                       };
           }
           finally
           {
               dbconnection.Close();
           }
            return player;
        }

        /// <summary>
        /// Returns every shops row in read order, or an empty list when the table has none; each
        /// position and spawn is rebuilt from its three float columns.
        /// </summary>
        public static List<ShopsTable> GetShops()
        {
            List<ShopsTable> shops = new List<ShopsTable>();

            string select = "select * from " + shopTable;
            MySqlCommand command = new MySqlCommand(select, dbconnection);

            try
            {
                dbconnection.Open();
                MySqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // fromdate is kept as text through ToString, and a NULL in any cast column
                    // throws, as in GetPlayerData.
                    ShopsTable shop = new ShopsTable()
                    {
                        shopID = (int)reader["shopID"],
                        shopType = reader["shoptype"].ToString(),
                        shopPosition = new Vector3((float)reader["positionX"], (float)reader["positionY"], (float)reader["positionZ"]),
                        shopSpawn = new Vector3((float)reader["spawnX"], (float)reader["spawnY"], (float)reader["spawnZ"]),
                        timestamp = reader["fromdate"].ToString()
                    };

                    shops.Add(shop);
                }
            }
            finally
            {
                dbconnection.Close();
            }
            return shops;
        }

        /// <summary>
        /// Decides whether to create the players table by selecting from it: exist becomes true
        /// only when at least one row is read. An empty existing table or a failed select both lead
        /// to the create statement, and if that fails because the table exists, the failure is only
        /// logged.
        /// </summary>
        public static MySqlConnection CreatePlayersTable()
        {
            string check = "select * from " + playersTable;
            MySqlCommand command = new MySqlCommand(check, dbconnection);

            bool exist = false;

            // Opened outside the try blocks and closed at the end without a finally; an Open
            // failure reaches the caller with no log line.
            dbconnection.Open();

            try
            {
                MySqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    exist = reader.HasRows;
                }
                // Closed before the create command runs, because the connection cannot execute
                // another command while this reader is open.
                reader.Close();
            }
            catch
            {
                Debug.WriteLine("DBConnector checkTable: error while checking table " + playersTable);
            }

            if (!exist)
            {
                try
                {
                    // fromdate defaults to the insert time, so rows written by Insert get a
                    // timestamp without supplying one.
                    check = "create table " + playersTable + "(userID varchar(50)," +
                        "isadmin bool," +
                        "bank float," +
                        "cash float," +
                        "fromdate timestamp null default current_timestamp);";

                    command = new MySqlCommand(check, dbconnection);
                    command.ExecuteNonQuery();
                    Debug.WriteLine("DBConnector: " + playersTable + " table created");
                }
                catch
                {
                    Debug.WriteLine("DBConnector CreatePlayersTable: can't create table " + playersTable + " or table already exists");
                }
            }
            dbconnection.Close();

            return null;
        }

        /// <summary>
        /// Uses the same check-then-create steps as CreatePlayersTable for the shops table, which
        /// has an int ID, a type of up to 20 characters and six float coordinates.
        /// </summary>
        public static MySqlConnection CreateShopsTable()
        {
            string check = "select * from " + shopTable;
            MySqlCommand command = new MySqlCommand(check, dbconnection);

            bool exist = false;

            dbconnection.Open();

            try
            {
                MySqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    exist = reader.HasRows;
                }
                reader.Close();
            }
            catch
            {
                Debug.WriteLine("DBConnector checkTable: error while checking table");
            }

            if (!exist)
            {
                try
                {
                    check = "create table " + shopTable + "(shopID int," +
                        "shoptype varchar(20)," +
                        "positionX float, " +
                        "positionY float, " +
                        "positionZ float, " +
                        "spawnX float, " +
                        "spawnY float, " +
                        "spawnZ float, " +
                        "fromdate timestamp null default current_timestamp);";

                    command = new MySqlCommand(check, dbconnection);
                    command.ExecuteNonQuery();
                    Debug.WriteLine("DBConnector: " + shopTable + " table created");
                }
                catch
                {
                    Debug.WriteLine("DBConnector CreateShopsTable: can't create table " + shopTable + " or table already exists");
                }
            }
            dbconnection.Close();

            return null;
        }
    }
}
