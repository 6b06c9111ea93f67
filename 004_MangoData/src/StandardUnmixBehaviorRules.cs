namespace Mango.Data
{
    /// <summary>The unmix behaviour of UnmixBehaviorRulesBase, with nothing changed.</summary>
    public sealed class StandardUnmixBehaviorRules : UnmixBehaviorRulesBase
    {
    }
}
