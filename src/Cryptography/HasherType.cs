/*
 * Lists the selectable hash algorithms; SHA512 is the only member.
 */
namespace PassKeeper.Cryptography {
    public enum HasherType {
        SHA512
    }
}
