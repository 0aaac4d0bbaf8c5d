/*
 * Constant strings for the names of dynamic objects, plus a notification-mode enum. Each _TM name
 * is built by appending "_TM" to its base name.
 */
namespace TellaDor
{
    /// <summary>
    /// Prefab names of the dynamic objects and of their Training Manager placeholders (prefab name + "_TM").
    /// </summary>
    public static class ApplicationConstants
    {
        public enum CargoMovedNotificationMode { None, OnMoved }

        /// <summary>
        /// Because these are const, each concatenation is folded into one literal, e.g.
        /// CONEAGX_NAME_TM is "ConeAGX_TM". Code compiled against them keeps that literal, so
        /// changing a value means rebuilding its callers.
        /// </summary>
        public const string CONEAGX_NAME = "ConeAGX";
        public const string CONEAGX_NAME_TM = CONEAGX_NAME + "_TM";
        public const string POSTAGX_NAME = "PostAGX";
        public const string POSTAGX_NAME_TM = POSTAGX_NAME + "_TM";
        public const string PALLETAGX_NAME = "PalletAGX";
        public const string PALLETAGX_NAME_TM = PALLETAGX_NAME + "_TM";
        /// <summary>
        /// From here on the names contain spaces and parentheses and must be matched exactly as
        /// written, e.g. "Pallet Of 8 Packages_TM".
        /// </summary>
        public const string PALLET_SPLIT_8BOXES_NAME = "Pallet Of 8 Packages";
        public const string PALLET_SPLIT_8BOXES_NAME_TM = PALLET_SPLIT_8BOXES_NAME + "_TM";
        public const string PALLET_HEAVY_BARRELS_NAME = "Pallet Of Barrels (Heavy Weight)";
        public const string PALLET_HEAVY_BARRELS_NAME_TM = PALLET_HEAVY_BARRELS_NAME + "_TM";
        public const string PALLET_NORMAL_BARRELS_NAME = "Pallet Of Barrels (Normal Weight)";
        public const string PALLET_NORMAL_BARRELS_NAME_TM = PALLET_NORMAL_BARRELS_NAME + "_TM";
        public const string PALLET_BOTTLES_WRAPPED_NAME = "Pallet Of Bottles Wrapped";
        public const string PALLET_BOTTLES_WRAPPED_NAME_TM = PALLET_BOTTLES_WRAPPED_NAME + "_TM";
        public const string PALLET_WATER_BOTTLES_WRAPPED_NAME = "Pallet Of Water Bottles Wrapped";
        public const string PALLET_WATER_BOTTLES_WRAPPED_NAME_TM = PALLET_WATER_BOTTLES_WRAPPED_NAME + "_TM";
        public const string PALLET_REEL_NAME = "Pallet Of Reel";
        public const string PALLET_REEL_NAME_TM = PALLET_REEL_NAME + "_TM";
        public const string PALLET_TUBES_NAME = "Pallet Of Tubes";
        public const string PALLET_TUBES_NAME_TM = PALLET_TUBES_NAME + "_TM";
        /// <summary>
        /// The merged-package and tall pallets have a second name with " Wrapped" appended, and no
        /// _TM name here.
        /// </summary>
        public const string PALLET_HEAVY_MERGEDBOXES_NAME = "Pallet Of Packages (Merged) (Heavy Weight)";
        public const string PALLET_HEAVY_MERGEDBOXES_WRAPPED_NAME = "Pallet Of Packages (Merged) (Heavy Weight) Wrapped";
        public const string PALLET_NORMAL_MERGEDBOXES_NAME = "Pallet Of Packages (Merged) (Normal Weight)";
        public const string PALLET_NORMAL_MERGEDBOXES_WRAPPED_NAME = "Pallet Of Packages (Merged) (Normal Weight) Wrapped";
        public const string PALLET_TALL_NAME = "Pallet Of Packages Tall (Merged) (Heavy Weight)";
        public const string PALLET_TALL_WRAPPED_NAME = "Pallet Of Packages Tall (Merged) (Heavy Weight) Wrapped";
    }
}
