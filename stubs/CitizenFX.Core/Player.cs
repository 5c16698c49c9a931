// Stand-in for the CitizenFX server runtime (not the real one): a connected player, known by its identifiers.
using System.Collections.Generic;

namespace CitizenFX.Core
{
    public class Player
    {
        public Player(params string[] identifiers)
        {
            Identifiers = identifiers;
        }

        public IEnumerable<string> Identifiers { get; }

        public override string ToString()
        {
            return string.Join(" ", Identifiers);
        }
    }
}
