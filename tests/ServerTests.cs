/*
 * Runs the server script in this process, one test at a time. Each test gets a new temporary
 * folder as the resource folder and a capture of everything written to the console. It then
 * delivers client events through GameServer.Deliver and checks two things: the client-event lines
 * the stub prints and the rows read straight from the database. The constructor and Dispose swap
 * process-wide state (the script list, the current directory and Console.Out), and each test
 * builds its own Server on top of that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CitizenFX.Core;
using MySqlConnector;
using Newtonsoft.Json;
using server;
using Xunit;

// Runs against the MariaDB that .ci/run sets up: schema fivem, user fivem with password fivem at 127.0.0.1.
public class ServerTests : IDisposable
{
    const string Connection = "Server=127.0.0.1;User ID=fivem;Password=fivem;Database=fivem";
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Each test instance gets its own folder, so DB.json written by one test is never seen by
    /// another.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// The license identifier becomes the stored userID: "license:test1" shows up as "test1" in the
    /// players table.
    /// </summary>
    readonly Player player = new Player("steam:1", "license:test1");

    public ServerTests()
    {
        // Scripts stay in the static list after a test ends. Without clearing, an earlier test's
        // Server would also handle each delivered event and print extra client events.
        GameServer.Scripts.Clear();
        // The stub's resource path is the current directory, so the script reads and writes
        // DB.json in this folder.
        Directory.SetCurrentDirectory(folder);
        // Synchronized because the readiness message arrives after the Server constructor returns,
        // so the script may write while the test is reading the output.
        Console.SetOut(TextWriter.Synchronized(output));
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // Moves out of the folder before deleting it recursively, so the current directory is not
        // the folder being removed.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(folder, true);
    }

    void StartWithDatabase()
    {
        File.WriteAllText("DB.json", JsonConvert.SerializeObject(new DBJSON { useDB = true, connection = "127.0.0.1", username = "fivem", password = "fivem", schema = "fivem" }));
        // Dropping both tables makes every database test start with no players or shops and has
        // the script create the tables again.
        Query("drop table if exists players, shops");
        new Server();
        // Polls at most 100 times with 100 ms sleeps, about ten seconds, before the assert below
        // fails the test.
        for (int i = 0; i < 100 && !output.ToString().Contains("Database ready!"); i++)
            Thread.Sleep(100);
        Assert.Contains("Database ready!", output.ToString());
    }

    static List<string> Query(string sql)
    {
        using (var connection = new MySqlConnection(Connection))
        {
            connection.Open();
            using (var reader = new MySqlCommand(sql, connection).ExecuteReader())
            {
                var rows = new List<string>();
                while (reader.Read())
                    rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                return rows;
            }
        }
    }

    string[] Sent(string clientEvent)
    {
        // Trimming '\r' lets the prefix match work when WriteLine ends lines with "\r\n". Only
        // lines of the form "<event> -> " are kept.
        return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(clientEvent + " -> ")).ToArray();
    }

    [Fact]
    public void StartWithoutSettingsWritesDefaultSettings()
    {
        // The fresh folder has no DB.json, so the script writes its defaults there.
        new Server();

        DBJSON db = JsonConvert.DeserializeObject<DBJSON>(File.ReadAllText("DB.json"));
        Assert.False(db.useDB);
        Assert.Equal("fivem", db.schema);
    }

    [Fact]
    public void StartWithDatabaseCreatesTables()
    {
        StartWithDatabase();

        Assert.Equal(new[] { "players", "shops" }, Query("show tables").OrderBy(t => t));
    }

    [Fact]
    public void GetDataInsertsNewPlayerWithStartingCash()
    {
        StartWithDatabase();

        GameServer.Deliver(player, "Server:GetData");

        // The arguments match the row's isadmin, bank and cash columns: false, 0 and 5000.
        Assert.Equal(new[] { "Client:LoadData -> steam:1 license:test1 [false,0,5000.0]" }, Sent("Client:LoadData"));
        Assert.Equal(new[] { "test1 False 0 5000" }, Query("select userID, isadmin, bank, cash from players"));
    }

    [Fact]
    public void EditMoneyAddsToStoredMoney()
    {
        StartWithDatabase();
        GameServer.Deliver(player, "Server:GetData");

        // Starting from bank 0 and cash 5000, adding 250 and -100 gives 250 and 4900, which shows
        // the values are added rather than replacing.
        GameServer.Deliver(player, "Server:EditMoney", 250, -100);
        GameServer.Deliver(player, "Server:GetData");

        Assert.Equal("Client:LoadData -> steam:1 license:test1 [false,250.0,4900.0]", Sent("Client:LoadData").Last());
    }

    [Fact]
    public void AddShopStoresShopsAndSetsSpawnOfNearbyShop()
    {
        StartWithDatabase();
        GameServer.Deliver(player, "Server:GetData");
        GameServer.Deliver(player, "Server:AddShop", "repairshop", new Vector3(1, 2, 3));
        Assert.Empty(Query("select shopID from shops")); // only admins add shops
        Query("update players set isadmin = true");

        GameServer.Deliver(player, "Server:AddShop", "repairshop", new Vector3(1, 2, 3));
        GameServer.Deliver(player, "Server:AddShop", "cardealer", new Vector3(500, 0, 0));
        GameServer.Deliver(player, "Server:AddShop", "spawn", new Vector3(10, 2, 3));
        GameServer.Deliver(player, "Server:AddShop", "boat", new Vector3(0, 0, 0));

        string[] sent = Sent("Client:GetShops");
        // Every accepted call broadcasts one line per stored shop. The first call sends 1 line,
        // and each of the next three sends 2. Skip(5) keeps only the last broadcast.
        Assert.Equal(1 + 2 + 2 + 2, sent.Length);
        // The spawn at (10,2,3) lies 9 units from the repairshop and about 490 from the cardealer,
        // so only the repairshop's spawn changes. The cardealer keeps (0,0,0).
        Assert.Equal(new[]
        {
            "Client:GetShops -> all players [0,\"repairshop\",{\"X\":1.0,\"Y\":2.0,\"Z\":3.0},{\"X\":10.0,\"Y\":2.0,\"Z\":3.0}]",
            "Client:GetShops -> all players [1,\"cardealer\",{\"X\":500.0,\"Y\":0.0,\"Z\":0.0},{\"X\":0.0,\"Y\":0.0,\"Z\":0.0}]",
        }, sent.Skip(5));
    }

    [Fact]
    public void GetShopsAnswersTheAskingPlayer()
    {
        StartWithDatabase();
        // The admin row is inserted directly, so AddShop is accepted without a GetData first.
        Query("insert into players (userID, isadmin, bank, cash) values ('test1', true, 0, 0)");
        GameServer.Deliver(player, "Server:AddShop", "cardealer", new Vector3(1, 2, 3));

        GameServer.Deliver(player, "Server:GetShops");

        // When a player asks, the answer goes to that player's identifiers rather than to "all
        // players".
        Assert.Equal("Client:GetShops -> steam:1 license:test1 [0,\"cardealer\",{\"X\":1.0,\"Y\":2.0,\"Z\":3.0},{\"X\":0.0,\"Y\":0.0,\"Z\":0.0}]", Sent("Client:GetShops").Last());
    }

    [Fact]
    public void ReadErrorsFailTheEventAndKeepDataAndConnection()
    {
        StartWithDatabase();
        // Both rows leave columns out. The test expects the script to fail when it reads them
        // back.
        Query("insert into players (userID, isadmin) values ('test1', true)");
        Query("insert into shops (shopID, shoptype, positionX, positionY, positionZ) values (0, 'cardealer', 1, 2, 3)");
        Player other = new Player("license:test2");

        // Deliver calls handlers through MethodInfo.Invoke, which wraps a handler's exception in
        // TargetInvocationException.
        Assert.Throws<TargetInvocationException>(() => GameServer.Deliver(player, "Server:GetData"));
        Assert.Throws<TargetInvocationException>(() => GameServer.Deliver(other, "Server:GetShops"));
        // After two failed events, a new player is still inserted. This shows the connection still
        // works and test1's row was not deleted.
        GameServer.Deliver(other, "Server:GetData");

        Assert.Equal(new[] { "test1", "test2" }, Query("select userID from players order by userID"));
    }

    [Fact]
    public void GetTrafficSendsWhatSetTrafficStored()
    {
        // No database is set up, which shows traffic settings need no database.
        new Server();

        GameServer.Deliver(player, "Server:SetTraffic", 1.5f, 0.5f, 0.25f, 0, true, false, true);
        GameServer.Deliver(player, "Server:GetTraffic");
        GameServer.Deliver(player, "Server:GetTraffic", false);

        // Three deliveries give two lines: one broadcast and one to this player. Each carries the
        // seven values SetTraffic stored.
        Assert.Equal(new[]
        {
            "Client:GetTraffic -> all players [1.5,0.5,0.25,0.0,true,false,true]",
            "Client:GetTraffic -> steam:1 license:test1 [1.5,0.5,0.25,0.0,true,false,true]",
        }, Sent("Client:GetTraffic"));
    }
}
