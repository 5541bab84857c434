namespace PassKeeper.Data
{
    /// <summary>
    /// ParseException that carries why signature verification failed. It uses the base
    /// parameterless constructor, so there is no message or inner exception.
    /// </summary>
    public class SignatureVerificationException : ParseException
    {
        private readonly SignatureVerificationFailureReason _reason;

        public SignatureVerificationException(
            SignatureVerificationFailureReason reason)
        {
            _reason = reason;
        }

        public SignatureVerificationFailureReason Reason
        {
            get
            {
                return _reason;
            }
        }
    }
}
