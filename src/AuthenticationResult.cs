/*
 * Tracks one sign-in result: the user name, the access token and when that token expires. The
 * constructor turns a period in seconds into an absolute local expiry time in ticks. IsExpired and
 * GetAccessToken both compare the current time against that stored expiry.
 */
using System;

namespace Dravinor
{
    public class AuthenticationResult
    {
        private const long MIN_VALIDITY_PERIOD_IN_TICKS = TimeSpan.TicksPerMinute * 10;
        private readonly string username;
        private readonly string accessToken;
        private string refeshToken;
        private readonly long expiryPeriodInSeconds;
        private readonly long expiryTimeAsTicks;


        public AuthenticationResult(
            string username,
            string accessToken = null,
            string refeshToken = null,
            long expiryPeriodInSeconds = -1)
        {
            this.username = username;
            this.accessToken = accessToken;
            this.refeshToken = refeshToken;
            this.expiryPeriodInSeconds = expiryPeriodInSeconds;

            // A period of zero or less leaves the expiry at DateTime.MaxValue, so the result never
            // expires; 3600 puts the expiry one hour after construction, in local time.
            expiryTimeAsTicks = DateTime.MaxValue.Ticks;
            if (expiryPeriodInSeconds > 0) {
                expiryTimeAsTicks = DateTime.Now.AddSeconds(expiryPeriodInSeconds).Ticks;
            }
        }

        public DateTime GetExpiryTime()
        {
            // Returns MaxValue for a result with no expiry, instead of rebuilding a DateTime from
            // the stored ticks.
            if (expiryTimeAsTicks >= DateTime.MaxValue.Ticks) return DateTime.MaxValue;
            return new DateTime(expiryTimeAsTicks);
        }

        public long GetExpiryTimeSecond()
        {
            // Returns the period given at construction, not the time remaining; it is -1 when none
            // was given.
            return expiryPeriodInSeconds;
        }

        public bool IsExpired()
        {
            return DateTime.Now.Ticks >= expiryTimeAsTicks;
        }

        public string GetAccessToken()
        {
            // An expired result hands out null rather than a stale token.
            if (IsExpired()) {
                return null;
            }
            else {
                return accessToken;
            }
        }

    }
}
