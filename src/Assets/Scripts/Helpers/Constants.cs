/*
 * HTTP method names for a CSRequestHelper's Method, as CrossPromoInterstitial.LoadPromo uses GET.
 */
namespace Assets.Scripts.Helpers
{
    public static class Constants
    {
        public const string JSON_GET_METHOD = "GET";
        public const string JSON_PUT_METHOD = "PUT";
    }
}
