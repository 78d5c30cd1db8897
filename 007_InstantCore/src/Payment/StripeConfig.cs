/*
 * Holds the Stripe API key as a compile-time constant.
 */
namespace InstantCore.Payment
{
    public static class StripeConfig
    {
        public const string ApiKey = "YOUR_STRIPE_API_KEY";
    }
}
