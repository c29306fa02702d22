/*
 * Names four target kinds: scoring, grouping, time trial and hit-or-miss.
 */
namespace LorsaNo.Models
{
    public enum TargetType
    {
        ScoringTarget,
        Grouping,
        TimeTrial,
        HitMiss
    }
}
