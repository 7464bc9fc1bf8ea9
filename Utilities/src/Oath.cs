using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    public class Oath
    {
        private const int SEED_LENGTH = 40;
        public const int SHA256_KEY_LENGTH = 32;
        public const string BAD_TOKEN_SEED = "Bad Token Seed";
        private static readonly DateTime JanFirst1970 = new DateTime(1970, 1, 1);
        private const long TIME_STEP = 60000;
        private const int MAX_OATH_LENGTH = 8;         // This is the maximum length that each string can be
        private const int LENGTH_FOR_LONG_STRINGS = 5; // This is the length that strings are when OTP length is > 8.
        private readonly int otpLength;                // This is the total length of the OTP
        private readonly int stringLength;             // This is the length of each individual string.
        private readonly int numStrings;               // This is the number of strings to make

        public Oath(string seed, int length)
        {
            Seed = seed;
            otpLength = length;
            if (otpLength <= MAX_OATH_LENGTH)
            {
                stringLength = otpLength;
                numStrings = 1;
            }
            else
            {
                stringLength = LENGTH_FOR_LONG_STRINGS;
                // Long codes are built from several pieces; e.g. length 12 gives (12 - 1) / 5 + 1
                // = 3 pieces of 5 digits, so each event has event numbers of its own.
                numStrings = (otpLength - 1) / LENGTH_FOR_LONG_STRINGS + 1;
            }
        }

        /// <summary>
        /// Repeats the provision code until it reaches 40 characters, then truncates; e.g. "abc"
        /// becomes "abcabc...a". Null or empty input gives an empty seed.
        /// </summary>
        public static string GetSeedFromProvisionCode(string provisionCode)
        {
            if (string.IsNullOrEmpty(provisionCode))
            {
                return "";
            }

            var seedBuilder = new StringBuilder(SEED_LENGTH + provisionCode.Length);
            while (seedBuilder.Length < SEED_LENGTH)
            {
                seedBuilder.Append(provisionCode);
            }

            return seedBuilder.ToString(0, SEED_LENGTH);
        }

        public string Seed { get; private set; }

        /// <summary>
        /// Generate a code for this token for the current time.
        /// </summary>
        /// <returns>An OTP!</returns>
        public string GetTimeBasedOtp()
        {
            // Event numbers are whole minutes since the Unix epoch in UTC, because TIME_STEP is
            // 60000 ms.
            long timeFromZero = (long)(DateTime.UtcNow - JanFirst1970).TotalMilliseconds;
            var timeSlot = timeFromZero / TIME_STEP;

            return GetOtp(timeSlot);
        }

        /// <summary>
        /// Generate a code for this token from a specific 'event' or 'time'.
        /// OATH does not consider time; instead it considers 'events'; this is an abstract construct that the server
        ///  will have to agree on (typically the time in whole minutes).
        /// </summary>
        /// <param name="eventNumber">A unique number for each successive authentication attempt (or longer).</param>
        /// <returns>An OTP!</returns>
        public string GetOtp(long eventNumber)
        {
            // If this is a short request, we treat it specially
            if (otpLength <= MAX_OATH_LENGTH)
            {
                return GetOathString(eventNumber, otpLength);
            }

            var otpBuilder = new StringBuilder(otpLength);

            // We give each string with a unique eventNumber, but make sure that more than one token 
            // in the same 'minute' doesn't end up with the same final token.
            var stringEventNumber = eventNumber * numStrings;
            while (otpBuilder.Length < otpLength)
            {
                otpBuilder.Append(GetOathString(stringEventNumber++, stringLength));
            }

            //  Just in case we did make a little too much... limit the output to the OTP length.
            return otpBuilder.ToString(0, otpLength);
        }

        private string GetOathString(long eventNumber, int length)
        {
            // The counter is the event number as 8 big-endian bytes, most significant byte first.
            var counter = new byte[8];
            var movingCounter = eventNumber;
            for (int i = counter.Length - 1; i >= 0; i--)
            {
                counter[i] = (byte)(movingCounter & 0xff);
                movingCounter >>= 8;
            }

            var hash = HmacSha(HexToBytes(Seed), counter);

            // The low 4 bits of the last hash byte pick the offset (0..15), so offset + 3 is at
            // most 18 and stays inside both the 20-byte SHA-1 and 32-byte SHA-256 hashes.
            var offset = hash[hash.Length - 1] & 0xf;
            // Clearing the top bit keeps the 31-bit value non-negative, so the modulo in
            // MaskDigits never yields a minus sign.
            var binary = ((hash[offset] & 0x7f) << 24) |      //Lose the most significant bit to make a 4 byte number (Uses only 31 bits)
                         ((hash[offset + 1] & 0xff) << 16) |  //'shift' the bytes around to make a number
                         ((hash[offset + 2] & 0xff) << 8) |
                         ((hash[offset + 3] & 0xff));

            var otpInt = MaskDigits(binary);
            var otpString = otpInt.ToString();

            //  'Pad' the string to make sure we have the requested number of digits.
            while (otpString.Length < length)
            {
                otpString = "0" + otpString;
            }

            return otpString;
        }

        private byte[] HmacSha(byte[] seed, byte[] counter)
        {
            HMAC hmac;
            // A 32-byte key selects HMAC-SHA256; any other length, including a 20-byte key from
            // the 40-character seed, uses HMAC-SHA1.
            if (seed.Length == SHA256_KEY_LENGTH)
            {
                hmac = new HMACSHA256(seed);
            }
            else
            {
                hmac = new HMACSHA1(seed);
            }
            using (hmac)
            {
                return hmac.ComputeHash(counter);
            }
        }

        private static byte[] HexToBytes(string hexInputString)
        {
            // Two hex characters make one byte, and an odd trailing character is ignored; a
            // non-hex pair raises OathException with BAD_TOKEN_SEED.
            var sharedSecretArray = new byte[hexInputString.Length / 2];

            try
            {
                for (var i = 0; i < sharedSecretArray.Length; i++)
                {
                    sharedSecretArray[i] = (byte)(Convert.ToInt16(hexInputString.Substring(2 * i, 2), 16));
                }

                return sharedSecretArray;
            }
            catch (ArgumentException)
            {
                throw new OathException(BAD_TOKEN_SEED);
            }
            catch (FormatException)
            {
                throw new OathException(BAD_TOKEN_SEED);
            }
        }

        private int MaskDigits(int code)
        {
            // The modulus follows stringLength, not the requested length; e.g. stringLength 6
            // keeps the value's last 6 decimal digits.
            var mask = (int)Math.Pow(10, stringLength);
            return code % mask;
        }
    }

    internal class OathException : Exception
    {
        public OathException(string message) : base(message)
        {
        }
    }
}
