/*
 * Predicate expressions over a component's criticality, type, category and inventory flag. Callers
 * join them with And and Or from ExpressionExtension; for example,
 * DriverComponentType.Or(FirmwareComponentType).And(CriticalCriticality) picks critical driver or
 * firmware updates. Each "Other" filter matches what none of its named filters match.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     The filters a user can combine to choose updates.
    /// </summary>
    public static class Filters
    {
        /// <summary>
        /// These must list exactly the names used by the named filters below, or a component would
        /// match both a named filter and "Other", or neither.
        /// </summary>
        private static readonly string[] _NamedComponentTypes = { "Application", "BIOS", "Driver", "Firmware", "Utility" };
        private static readonly string[] _NamedCategories = { "Audio", "Chipset", "Input", "Network", "Storage", "Video" };

        /// <summary>
        /// All comparisons are exact and case-sensitive, so "critical" matches none of these.
        /// </summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> CriticalCriticality = c => c.Criticality == "Critical";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> RecommendedCriticality = c => c.Criticality == "Recommended";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OptionalCriticality = c => c.Criticality == "Optional";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> SecurityCriticality = c => c.Criticality == "Security";

        public static readonly Expression<Predicate<SoftwareComponentFilter>> AppComponentType = c => c.ComponentType == "Application";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> BiosComponentType = c => c.ComponentType == "BIOS";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> DriverComponentType = c => c.ComponentType == "Driver";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> FirmwareComponentType = c => c.ComponentType == "Firmware";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> UtilityComponentType = c => c.ComponentType == "Utility";
        /// <summary>
        /// A null component type is not in the list, so "Other" matches it.
        /// </summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherComponentTypes = c => !_NamedComponentTypes.Contains(c.ComponentType);

        public static readonly Expression<Predicate<SoftwareComponentFilter>> AudioCategory = c => c.Category == "Audio";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> ChipSetCategory = c => c.Category == "Chipset";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> InputCategory = c => c.Category == "Input";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> NetworkCategory = c => c.Category == "Network";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> StorageCategory = c => c.Category == "Storage";
        public static readonly Expression<Predicate<SoftwareComponentFilter>> VideoCategory = c => c.Category == "Video";
        /// <summary>
        /// A null category also falls under "Other".
        /// </summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherCategories = c => !_NamedCategories.Contains(c.Category);

        /// <summary>
        /// Compiled with the other filters, this joins the inventory flag to the rest of the
        /// condition.
        /// </summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> IsInventoryComponent = c => c.IsInventoryComponent;
    }
}
