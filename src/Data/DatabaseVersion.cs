/*
 * Names the database format versions; Version1_0 is the only value.
 */
namespace PassKeeper.Data {
    public enum DatabaseVersion {
        Version1_0
    }
}
