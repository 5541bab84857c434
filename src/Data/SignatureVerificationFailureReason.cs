/*
 * Names why a signature check failed: missing, invalid or multiple signatures.
 */
namespace PassKeeper.Data {
    public enum SignatureVerificationFailureReason {
        MissingSignature,
        InvalidSignature,
        MultipleSignature
    }
}
