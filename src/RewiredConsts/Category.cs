/*
 * Rewired category IDs: Default is 0 and UI is 1.
 */
namespace RewiredConsts {
    public static class Category {
        public const int Default = 0;
        public const int UI = 1;
    }
}
