/*
 * What SecureStorage keeps of a licence between runs: first use, number of uses and the dates of the last
 * validation and the last genuine check.
 */
using System;

namespace Veldevik.Common.License
{
    public class LicenseState
    {
        public DateTime FirstUse { get; set; }

        public int Uses { get; set; }

        public DateTime LastValidation { get; set; }

        public bool IsDaylightSavingsTime { get; set; }

        public DateTime LastIsGenuine { get; set; }
    }
}
