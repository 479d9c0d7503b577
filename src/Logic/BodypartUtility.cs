/*
 * Walks a pawn's body part tree breadth-first from a given part and checks the hediffs attached to
 * each part. The five GetFirstMatchingBodyparts overloads are lazy iterators: each yields parts
 * that carry a target hediff and stops descending below any part where a match or an exception
 * hediff is found. ReplaceHediffFromBodypart walks the tree the same way, but it never prunes and
 * swaps matching hediffs throughout the subtree. All of them read the pawn's live hediff list, not
 * a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using HarmonyLib;

namespace MechaniteForge.Logic
{
    public static class BodypartUtility
    {
        /// <summary>
        /// Yields each part under startingPart, itself included, that has a hediff of hediffDef and
        /// no matching part above it on the path from startingPart. The inner scan has no break, so
        /// a part is yielded once per matching hediff. For example, two hediffDef instances on one
        /// hand yield the hand twice. If the torso matches, its children are never visited.
        /// </summary>
        public static IEnumerable <BodyPartRecord> GetFirstMatchingBodyparts(this Pawn pawn, BodyPartRecord startingPart, HediffDef hediffDef)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);

            // processedParts holds the current depth level and partsToProcess gathers the next
            // one. The do-while runs at least once, so startingPart itself is always checked. The
            // loop ends when a level adds no children.
            do
            {

                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {
                    var isMatch = false;
                    // The scan runs from the last hediff to the first. In this overload that
                    // direction changes only the order of duplicate yields.
                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part && hediff.def == hediffDef)
                        {
                            isMatch = true;
                            yield return part;
                        }
                    }
                    // Only unmatched parts queue their children, and this is what prunes the
                    // search below a match.
                    if (!isMatch)
                    {
                        for (int i = 0; i < part.parts.Count; i++)
                        {
                            partsToProcess.Add(part.parts[i]);
                        }
                    }

                }

                // Clearing after the foreach, not inside it, keeps processedParts unchanged while
                // it is being enumerated.
                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }

        /// <summary>
        /// Works like the plain overload, except that a hediff of hediffExceptionDef on a part
        /// blocks it. A blocked part is not yielded and its children are not searched. Both
        /// branches break, so each part is yielded at most once.
        /// </summary>
        public static IEnumerable<BodyPartRecord> GetFirstMatchingBodyparts(this Pawn pawn, 
            BodyPartRecord startingPart, HediffDef hediffDef, HediffDef hediffExceptionDef)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);
            do
            {
                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {
                    var isMatch = false;
                    // The scan runs backwards and breaks on the first relevant hediff, so when a
                    // part has both defs, the one later in the list decides. For example, with the
                    // list [target on arm, exception on arm] the exception is seen first and the
                    // arm is skipped. With the reverse order, the arm is yielded.
                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part)
                        {
                            if (hediff.def == hediffExceptionDef)
                            {
                                isMatch = true;
                                break;

                            }
                            else if (hediff.def == hediffDef)
                            {
                                isMatch = true;
                                yield return part;
                                break;
                            }

                        }
                    }
                    if (!isMatch)
                    {

                        for (int i = 0; i < part.parts.Count; i++)
                        {
                            partsToProcess.Add(part.parts[i]);
                        }
                    }

                }

                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }

        /// <summary>
        /// Adds extraExceptionPredicate as a second blocking test. It runs for each hediff on a
        /// visited part whose def is not hediffExceptionDef, until the scan breaks.
        /// </summary>
        public static IEnumerable<BodyPartRecord> GetFirstMatchingBodyparts(this Pawn pawn,
            BodyPartRecord startingPart, HediffDef hediffDef, HediffDef hediffExceptionDef, Predicate<Hediff> extraExceptionPredicate)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);
            do
            {
                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {
                    var isMatch = false;
                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part)
                        {
                            // The predicate is tested before hediffDef. A hediff of the target def
                            // that satisfies it therefore blocks the part instead of matching it.
                            if (hediff.def == hediffExceptionDef || extraExceptionPredicate(hediff))
                            {
                                isMatch = true;
                                break;
                            }
                            else if (hediff.def == hediffDef)
                            {
                                isMatch = true;
                                yield return part;
                                break;
                            }

                        }
                    }
                    if (!isMatch)
                    {

                        for (int i = 0; i < part.parts.Count; i++)
                        {
                            partsToProcess.Add(part.parts[i]);
                        }
                    }

                }

                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }

        /// <summary>
        /// Same as the single-exception overload, except that any def in hediffExceptionDefs blocks
        /// the part.
        /// </summary>
        public static IEnumerable<BodyPartRecord> GetFirstMatchingBodyparts(this Pawn pawn,
            BodyPartRecord startingPart, HediffDef hediffDef, HediffDef[] hediffExceptionDefs)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);
            do
            {
                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {
                    var isMatch = false;
                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part)
                        {
                            // Exceptions are tested first, so a def listed both here and as
                            // hediffDef counts as an exception.
                            if (hediffExceptionDefs.Contains(hediff.def))
                            {
                                isMatch = true;
                                break;

                            }
                            else if (hediff.def == hediffDef)
                            {
                                isMatch = true;
                                yield return part;
                                break;
                            }

                        }
                    }
                    if (!isMatch)
                    {

                        for (int i = 0; i < part.parts.Count; i++)
                        {
                            partsToProcess.Add(part.parts[i]);
                        }
                    }

                }

                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }

        /// <summary>
        /// Matches any def in hediffDefs and has no exception test. The scan breaks on the first
        /// hit, so each part is yielded at most once.
        /// </summary>
        public static IEnumerable<BodyPartRecord> GetFirstMatchingBodyparts(this Pawn pawn,
            BodyPartRecord startingPart, HediffDef[] hediffDefs)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);
            do
            {
                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {
                    var isMatch = false;

                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part && hediffDefs.Contains(hediff.def))
                        {
                            isMatch = true;
                            yield return part;
                            break;
                        }
                    }
                    if (!isMatch)
                    {
                        for (int i = 0; i < part.parts.Count; i++)
                        {
                            partsToProcess.Add(part.parts[i]);
                        }
                    }

                }

                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }

        /// <summary>
        /// Replaces each hediff of hediffDef on startingPart and all its descendants with a new
        /// hediff of replaceWithDef made for the same part. Unlike the search methods, it does not
        /// stop at a match, so nested parts all change in one call.
        /// </summary>
        public static void ReplaceHediffFromBodypart (this Pawn pawn, 
            BodyPartRecord startingPart, HediffDef hediffDef, HediffDef replaceWithDef)
        {
            var hediffs = pawn.health.hediffSet.hediffs;
            var processedParts = new List<BodyPartRecord>();
            var partsToProcess = new List<BodyPartRecord>();
            partsToProcess.Add(startingPart);

            do
            {
                processedParts.AddRange(partsToProcess);
                partsToProcess.Clear();

                foreach (BodyPartRecord part in processedParts)
                {

                    // Walking backwards lets index j be reused in place. The removal plus insert
                    // keeps the list length the same, so indexes below j are untouched. A
                    // replaceWithDef equal to hediffDef is also never revisited.
                    for (int j = hediffs.Count - 1; j >= 0; j--)
                    {
                        var hediff = hediffs[j];
                        if (hediff.Part == part && hediff.def == hediffDef)
                        {
                            // Works on the list directly: remove, notify with PostRemoved, then
                            // insert at the same position, run PostAdd and dirty the set's caches.
                            // The order of the other hediffs is kept.
                            hediffs.RemoveAt(j);
                            hediff.PostRemoved();
                            // Nothing from the old hediff is copied to the new one here.
                            Hediff newHediff = HediffMaker.MakeHediff(replaceWithDef, pawn, part);
                            hediffs.Insert(j, newHediff);
                            newHediff.PostAdd(null);
                            pawn.health.hediffSet.DirtyCache();

                        }
                    }

                    // Children are queued whether or not the part matched, so the whole subtree is
                    // visited.
                    for (int i = 0; i < part.parts.Count; i++)
                    {
                        partsToProcess.Add(part.parts[i]);
                    }


                }

                processedParts.Clear();
            }

            while (partsToProcess.Count > 0);
        }
    }
}
