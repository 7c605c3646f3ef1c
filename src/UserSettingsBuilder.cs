/*
 * Builds the proxy and the software-component filter for an update run from the stored user
 * settings. The proxy property returns null unless the settings turn off the default proxy, in
 * which case it creates one from the configured server. The filter property chooses, by brand and
 * executable name, between a filter built from the user's update-filter selections and a fixed
 * critical-or-recommended filter, and in both branches ANDs the result with the
 * inventory-component filter. The user-built filter ORs the selected options within each of three
 * groups (criticality, update type, device category) and ANDs together only the groups that have
 * at least one selection.
 */
using System;
using System.Linq.Expressions;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.UpdateScheduler
{
    public static class UserSettingsBuilder
    {
        /// <summary>
        /// Recomputed from the settings on every read, so a change to the proxy settings takes
        /// effect on the next access; yields null while UseDefaultProxy is true.
        /// </summary>
        public static ProxyInfo UserCustomizedProxy
        {
            get
            {
                ProxyInfo proxyInfo = null;

                if (!Settings.General.CustomProxySettings.UseDefaultProxy)
                {
                    proxyInfo = ProxySelector.CreateCustomProxy(Settings.General.CustomProxySettings.Server, null);
                }

                return proxyInfo;
            }
        }

        public static Expression<Predicate<SoftwareComponentFilter>> UserCustomizedFilter
        {
            get
            {
                Expression<Predicate<SoftwareComponentFilter>> filterExpression = null;
                // The user-built filter applies for BrandType.Alienware, or when the brand is
                // Unknown and the executable name equals "TorritixCommandUpdate" exactly (ordinal,
                // case-sensitive); any other brand gets the fixed filter.
                if ((ClientInfo.Brand == BrandType.Unknown && "TorritixCommandUpdate".Equals(Settings.AppExeName)) ||
                    ClientInfo.Brand == BrandType.Alienware)
                {
                    filterExpression = GetFilterExpression();
                    // When no option in any group is selected, GetFilterExpression returns null,
                    // and that null is the target of this And call.
                    filterExpression = filterExpression.And(Filters.IsInventoryComponent);
                }
                else
                {
                    // Ignores the user's selections; method chaining groups this as (Critical Or
                    // Recommended) And Inventory.
                    filterExpression = Filters.CriticalCriticality.Or(Filters.RecommendedCriticality).And(Filters.IsInventoryComponent);
                }

                return filterExpression;
            }
        }

        /// <summary>
        /// Options within a group are ORed in the order listed, and a group with nothing selected
        /// stays null and is dropped rather than matching nothing. Example: Critical and Security
        /// selected, only Driver selected, no category selected gives (Critical Or Security) And
        /// Driver, with no category condition. The result is null only when every group is empty.
        /// </summary>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilterExpression()
        {
            Expression<Predicate<SoftwareComponentFilter>> criticalityExpression = null;
            Expression<Predicate<SoftwareComponentFilter>> updateTypeExpression = null;
            Expression<Predicate<SoftwareComponentFilter>> categoryExpression = null;

            criticalityExpression = GetExpressionWithOrOperation(criticalityExpression, Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected,
                Filters.CriticalCriticality);
            criticalityExpression = GetExpressionWithOrOperation(criticalityExpression, Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected,
               Filters.OptionalCriticality);
            criticalityExpression = GetExpressionWithOrOperation(criticalityExpression, Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected,
               Filters.RecommendedCriticality);
            criticalityExpression = GetExpressionWithOrOperation(criticalityExpression, Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected,
               Filters.SecurityCriticality);

            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsApplicationSelected, Filters.AppComponentType);
            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsBiosSelected, Filters.BiosComponentType);
            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsDriverSelected, Filters.DriverComponentType);
            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsFirmwareSelected, Filters.FirmwareComponentType);
            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected, Filters.OtherComponentTypes);
            updateTypeExpression = GetExpressionWithOrOperation(updateTypeExpression, Settings.UpdateFilter.UpdateType.IsUtilitySelected, Filters.UtilityComponentType);

            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsAudioSelected, Filters.AudioCategory);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsChipsetSelected, Filters.ChipSetCategory);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected, Filters.OtherCategories);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsInputSelected, Filters.InputCategory);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsNetworkSelected, Filters.NetworkCategory);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsStorageSelected, Filters.StorageCategory);
            categoryExpression = GetExpressionWithOrOperation(categoryExpression, Settings.UpdateFilter.DeviceCategory.IsVideoSelected, Filters.VideoCategory);

            // Starting from null makes the first non-null group the base; the later calls skip any
            // group that is still null.
            Expression<Predicate<SoftwareComponentFilter>> firstExpression = GetExpressionWithAndOperation(null, criticalityExpression);
            Expression<Predicate<SoftwareComponentFilter>> secondExpression = GetExpressionWithAndOperation(firstExpression, updateTypeExpression);
            Expression<Predicate<SoftwareComponentFilter>> totalExpression = GetExpressionWithAndOperation(secondExpression, categoryExpression);

            return totalExpression;
        }

        /// <summary>
        /// Treats null as "no condition": it returns the other operand when one side is null,
        /// returns null when both are, and calls And only when both are set.
        /// </summary>
        private static Expression<Predicate<SoftwareComponentFilter>> GetExpressionWithAndOperation(Expression<Predicate<SoftwareComponentFilter>> firstExpression, Expression<Predicate<SoftwareComponentFilter>> secondExpression)
        {
            if (firstExpression == null)
            {
                return secondExpression;
            }

            if (secondExpression == null)
            {
                return firstExpression;
            }

            return firstExpression.And(secondExpression);
        }

        /// <summary>
        /// Folds one option into a group's running OR. The first selected option becomes the
        /// accumulator itself, so Or is never called on a null accumulator; an unselected option
        /// returns the accumulator unchanged, which may still be null.
        /// </summary>
        private static Expression<Predicate<SoftwareComponentFilter>> GetExpressionWithOrOperation(Expression<Predicate<SoftwareComponentFilter>> firstExpression, bool isSelected,
            Expression<Predicate<SoftwareComponentFilter>> secondExpression)
        {

            if (firstExpression == null && isSelected)
            {
                return secondExpression;
            }
            else if (isSelected)
            {
                return firstExpression.Or(secondExpression);
            }

            return firstExpression;
        }
    }
}
