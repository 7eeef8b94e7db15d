namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// How a send ended. Only TransientFailure lets WhatsAppRouter try the next transport;
    /// Indeterminate stops it because the message may already have gone out.
    /// </summary>
    public enum SendStatus
    {
        Ok,
        PermanentFailure,
        TransientFailure,
        Indeterminate,
    }
}
