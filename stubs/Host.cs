// A plain stand-in for the host game's assembly, which can't be had here. It holds only the
// members the mod calls, written from those calls.
using System;
using System.Collections.Generic;

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute
    {
    }
}

namespace Verse
{
    public class HediffDef
    {
        public string defName;
    }

    public class BodyPartRecord
    {
        public List<BodyPartRecord> parts = new List<BodyPartRecord>();
    }

    public class Hediff
    {
        public HediffDef def;
        public BodyPartRecord Part;

        public virtual void PostRemoved()
        {
        }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
    }

    public class Pawn
    {
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord part)
        {
            return new Hediff { def = def, Part = part };
        }
    }
}
