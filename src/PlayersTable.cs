/*
 * In-memory copy of one players row, filled by GetPlayerData and written by Insert and Edit.
 */
using CitizenFX.Core;

namespace server
{
    class PlayersTable
    {
        public string playerID { get; set; }
        public bool isAdmin { get; set; }
        public float bank { get; set; }
        public float cash { get; set; }
        public string timestamp { get; set; }
    }
}
