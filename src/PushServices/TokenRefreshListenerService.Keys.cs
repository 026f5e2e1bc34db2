namespace PushServices
{
    partial class TokenRefreshListenerService
    {
        /// <summary>The shared preference that holds the GCM registration key.</summary>
        const string GcmSenderKey = "GcmSenderKey";
    }
}
