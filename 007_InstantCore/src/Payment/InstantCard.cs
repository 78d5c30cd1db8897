namespace InstantCore.Payment
{
    /// <summary>
    /// A payment card handed to StripeManager.AddCard.
    /// </summary>
    public class InstantCard
    {
    }
}
