using System;
using System.IO;

namespace Torritix.Obviria.FrameworkCore
{
    public static partial class Storage
    {
        /// <summary>
        ///     The folder that holds the settings and the machine's data: OBVIRIA_DATA, or "Obviria"
        ///     under the user's local application data when it is not set.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("OBVIRIA_DATA");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obviria")
                    : folder;
            }
        }
    }
}
