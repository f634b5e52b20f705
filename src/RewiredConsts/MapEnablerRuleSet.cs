/*
 * Rewired map enabler rule set IDs; RuleSet0, at 0, is the only one.
 */
namespace RewiredConsts {
    public static class MapEnablerRuleSet {
        public const int RuleSet0 = 0;
    }
}
