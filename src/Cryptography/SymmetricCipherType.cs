/*
 * Lists the selectable symmetric ciphers; AES is the only member.
 */
namespace PassKeeper.Cryptography {
    public enum SymmetricCipherType {
        AES
    }
}
