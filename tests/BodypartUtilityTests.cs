/*
 * Tests the Pawn extension methods from MechaniteForge.Logic on a small hand-built body tree, plus
 * the stub mod loader. Each test puts hediffs straight into the pawn's list in a chosen order and
 * then checks one thing: which topmost parts a search yields, which parts an excluded def or
 * predicate hides, a search for any of several defs, or an in-place replacement. The last test
 * loads the mod's Defs folder and checks that each [DefOf] field got its def.
 */
using System;
using System.IO;
using System.Linq;
using MechaniteForge.Logic;
using Verse;
using Xunit;

namespace MechaniteForge.Tests
{
    public class BodypartUtilityTests
    {
        /// <summary>
        /// Records which hooks ran, so the replacement test can tell removed instances from newly
        /// added ones.
        /// </summary>
        class TrackedHediff : Hediff
        {
            public bool removed, added;

            public override void PostRemoved()
            {
                removed = true;
            }

            public override void PostAdd(DamageInfo? dinfo)
            {
                added = true;
            }
        }

        readonly HediffDef A = new HediffDef { defName = "A" }, B = new HediffDef { defName = "B" };
        readonly Pawn pawn = new Pawn();
        // torso -> (arm -> hand), leg, head
        readonly BodyPartRecord torso = new BodyPartRecord(), arm = new BodyPartRecord(), hand = new BodyPartRecord(),
            leg = new BodyPartRecord(), head = new BodyPartRecord();

        /// <summary>
        /// xUnit runs this constructor for every test, so each test starts with a fresh pawn and an
        /// empty tree with no hediffs.
        /// </summary>
        public BodypartUtilityTests()
        {
            torso.parts.AddRange(new[] { arm, leg, head });
            arm.parts.Add(hand);
        }

        /// <summary>
        /// Skips HediffMaker and PostAdd, so setup hediffs never show added. Call order sets list
        /// order, and both the later-def rule and the replacement indices depend on it.
        /// </summary>
        TrackedHediff Add(BodyPartRecord part, HediffDef def)
        {
            var hediff = new TrackedHediff { def = def, Part = part };
            pawn.health.hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        // B on arm hides A on hand; on leg two A are added after B, on head B after two A.
        void AddExclusionCase()
        {
            Add(arm, B); Add(hand, A); Add(leg, B); Add(leg, A); Add(leg, A); Add(head, A); Add(head, A); Add(head, B);
        }

        [Fact]
        public void FindsTopmostPartsAndYieldsEachInstance()
        {
            Add(arm, A); Add(hand, A); Add(leg, A); Add(leg, A);

            // The hand is not yielded because its parent arm already matched. The leg appears
            // twice because it carries two A instances.
            Assert.Equal(new[] { arm, leg, leg }, pawn.GetFirstMatchingBodyparts(torso, A));
        }

        [Fact]
        public void ExcludedPartsAreNeitherYieldedNorSearchedAndTheLaterDefDecides()
        {
            AddExclusionCase();

            // B on the arm hides the hand's A. On the leg, A comes after B and wins; on the head,
            // B comes last, so the head is excluded.
            Assert.Equal(new[] { leg }, pawn.GetFirstMatchingBodyparts(torso, A, B));
            Assert.Equal(new[] { leg }, pawn.GetFirstMatchingBodyparts(torso, A, null, hediff => hediff.def == B));
            Assert.Equal(new[] { leg }, pawn.GetFirstMatchingBodyparts(torso, A, new[] { B }));
            // With an empty array nothing is excluded. The arm has no A, so the search goes down
            // to the hand, which comes after leg and head, one level higher.
            Assert.Equal(new[] { leg, head, hand }, pawn.GetFirstMatchingBodyparts(torso, A, new HediffDef[0]));
        }

        [Fact]
        public void FindsTopmostPartsCarryingAnyOfSeveralDefsOnce()
        {
            AddExclusionCase();

            // Each part is yielded once even with several matching hediffs. The hand is not
            // searched because the arm matched B.
            Assert.Equal(new[] { arm, leg, head }, pawn.GetFirstMatchingBodyparts(torso, new[] { A, B }));
        }

        [Fact]
        public void ReplacesEveryInstanceInTheSubtreeAtTheSameIndex()
        {
            var onArm = Add(arm, A);
            var onHand = Add(hand, A);
            var other = Add(hand, B);
            var outside = Add(leg, A);
            var cured = new HediffDef { defName = "cured", hediffClass = typeof(TrackedHediff) };

            pawn.ReplaceHediffFromBodypart(arm, A, cured);

            var hediffs = pawn.health.hediffSet.hediffs;
            // Both A instances in the arm subtree become cured in slots 0 and 1. The hand's B and
            // the leg's A outside the subtree stay put.
            Assert.Equal(new[] { cured, cured, B, A }, hediffs.Select(hediff => hediff.def));
            Assert.Equal(new[] { arm, hand, hand, leg }, hediffs.Select(hediff => hediff.Part));
            Assert.Same(other, hediffs[2]);
            Assert.Same(outside, hediffs[3]);
            Assert.True(onArm.removed && onHand.removed);
            Assert.False(outside.removed);
            // The replacements are TrackedHediff because cured names that hediffClass, and PostAdd
            // ran on them.
            Assert.True(((TrackedHediff)hediffs[0]).added && ((TrackedHediff)hediffs[1]).added);
        }

        [Fact]
        public void LoadingTheModBindsEachDefOfFieldToItsDef()
        {
            // Four levels up from the test output folder is expected to be the mod root holding
            // Defs/. LoadMod throws if any field has no def there.
            ModLoader.LoadMod(Path.Combine(AppContext.BaseDirectory, "../../../.."), typeof(MFHediffDefOf).Assembly);

            Assert.Equal("MFProtoBodypart", MFHediffDefOf.MFProtoBodypart.defName);
            Assert.Equal("MFCuredBodypart", MFHediffDefOf.MFCuredBodypart.defName);
            Assert.Equal("MFBastionHigh", MFHediffDefOf.MFBastionHigh.defName);
        }
    }
}
