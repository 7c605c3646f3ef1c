/*
 * Finds the machine's brand from the system family name that the firmware reports.
 */
using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.UpdateClient
{
    public static class ClientInfo
    {
        /// <summary>
        /// The string is the whole path, with the value name last.
        /// </summary>
        private const string SYSTEM_FAMILY = "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\BIOS\\SystemFamily";

        /// <summary>
        ///     The machine's brand, from the system family its firmware reports.
        /// </summary>
        public static BrandType Brand
        {
            get
            {
                // The match ignores case. A missing value or any name that is not a member gives
                // Unknown, and Enum.TryParse also accepts a number string such as "1".
                return Enum.TryParse(Storage.Registry.GetValue(SYSTEM_FAMILY, null) as string, true, out BrandType brand)
                    ? brand : BrandType.Unknown;
            }
        }
    }

    public enum BrandType
    {
        Unknown,
        Alienware
    }
}
