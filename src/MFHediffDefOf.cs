/*
 * Holds hediff defs that RimWorld's DefOf loading fills by matching field names.
 */
using RimWorld;
using Verse;

namespace MechaniteForge
{
	[DefOf]
	public static class MFHediffDefOf
	{
        public static HediffDef MFProtoBodypart;
		public static HediffDef MFCuredBodypart;
		public static HediffDef MFBastionHigh;


    }

 
}
