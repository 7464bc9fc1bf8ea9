/*
 * Checks Oath against the RFC 4226 and RFC 6238 test values. It also checks that codes longer than
 * one HOTP value are spliced from pieces, that a seed that is not hex is refused, and how
 * GetSeedFromProvisionCode builds a seed.
 */
using System;
using System.Linq;
using Utilities;
using Xunit;

namespace LibraryTests
{
    public class OathTests
    {
        // RFC 4226's 20-byte secret "12345678901234567890" in hex.
        private const string Rfc4226Seed = "3132333435363738393031323334353637383930";

        [Fact]
        public void GetOtpGivesTheRfc4226HotpValues()
        {
            // The second argument is the code length in digits; GetOtp takes the counter, 0 to 9
            // here.
            var oath = new Oath(Rfc4226Seed, 6);
            Assert.Equal(
                new[] { "755224", "287082", "359152", "969429", "338314", "254676", "287922", "162583", "399871", "520489" },
                Enumerable.Range(0, 10).Select(i => oath.GetOtp(i)));
        }

        [Fact]
        public void A32ByteSeedUsesHmacSha256()
        {
            // RFC 6238's SHA-256 secret "12345678901234567890123456789012" at time step 1.
            Assert.Equal("46119246", new Oath(Rfc4226Seed + "313233343536373839303132", 8).GetOtp(1));
        }

        [Fact]
        public void LongCodesAreBuiltFromFiveDigitPieces()
        {
            // Pieces are the last 5 digits of RFC 4226's counters 0, 1, 2 (event 0) and 3, 4, 5 (event 1).
            var oath = new Oath(Rfc4226Seed, 12);
            // Three pieces give 15 digits, cut to 12: 55224, 87082 and 59152 join into
            // 552248708259152, whose first 12 digits are the expected code.
            Assert.Equal("552248708259", oath.GetOtp(0));
            Assert.Equal("694293831454", oath.GetOtp(1));
        }

        [Fact]
        public void ASeedThatIsNotHexIsRefused()
        {
            var ex = Assert.ThrowsAny<Exception>(() => new Oath("not a hex seed", 6).GetOtp(0));
            // Only the message is compared with BAD_TOKEN_SEED, so any exception type passes if it
            // carries that text.
            Assert.Equal(Oath.BAD_TOKEN_SEED, ex.Message);
        }

        [Fact]
        public void TheSeedRepeatsTheProvisionCodeTo40Characters()
        {
            Assert.Equal(string.Concat(Enumerable.Repeat("abcdefg", 6)).Substring(0, 40), Oath.GetSeedFromProvisionCode("abcdefg"));
            // A null provision code gives an empty seed, not an exception.
            Assert.Equal("", Oath.GetSeedFromProvisionCode(null));
        }
    }
}
