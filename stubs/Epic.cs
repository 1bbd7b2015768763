// Stand-in for the Epic Online Services SDK types the game's lobby wrapper uses: ids held in memory.
namespace Epic.OnlineServices
{
    public sealed class ProductUserId
    {
        readonly string id;
        ProductUserId(string id) { this.id = id; }
        /// <summary>
        /// Any non-empty string gives an id that counts as valid here, while the SDK checks ids
        /// natively.
        /// </summary>
        public static ProductUserId FromString(string productUserIdString) => string.IsNullOrEmpty(productUserIdString) ? null : new ProductUserId(productUserIdString);
        public bool IsValid() => !string.IsNullOrEmpty(id);
        public override string ToString() => id;
        public override bool Equals(object o) => o is ProductUserId p && p.id == id;
        public override int GetHashCode() => id.GetHashCode();
        public static bool operator ==(ProductUserId a, ProductUserId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ProductUserId a, ProductUserId b) => !(a == b);
    }
}

namespace Epic.OnlineServices.Lobby
{
    public enum LobbyAttributeVisibility { Public = 0, Private = 1 }
    public enum LobbyPermissionLevel { Publicadvertised = 0, Joinviapresence = 1, Inviteonly = 2 }
}
