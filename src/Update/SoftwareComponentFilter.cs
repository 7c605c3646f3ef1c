namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     What an update filter sees of a software component.
    /// </summary>
    public class SoftwareComponentFilter
    {
        /// <summary>
        ///     Critical, Recommended, Optional or Security.
        /// </summary>
        public string Criticality { get; set; }

        /// <summary>
        ///     Application, BIOS, Driver, Firmware, Utility, or another type.
        /// </summary>
        public string ComponentType { get; set; }

        /// <summary>
        ///     Audio, Chipset, Input, Network, Storage, Video, or another category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        ///     True when the component is part of this machine's inventory.
        /// </summary>
        public bool IsInventoryComponent { get; set; }
    }
}
