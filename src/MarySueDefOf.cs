/*
 * Def references that RimWorld's DefOf loader fills in by field name.
 */
using RimWorld;

namespace MarySue;

[DefOf]
public static class MarySueDefOf
{
    public static ThoughtDef MarySue_DeathHappyThought;
    public static XenotypeDef Fairy;
}
