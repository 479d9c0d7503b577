// Stands where the host game stands: loads the mod from its folder, builds one pawn and calls
// each body-part helper once, printing the parts that come back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MechaniteForge;
using MechaniteForge.Logic;
using Verse;

// Without an argument, the program looks four levels up from the build output folder, where the
// mod's Defs/ directory is expected.
var modFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "../../../..");
// Binds the MFHediffDefOf fields, so it must run before the three reads below.
ModLoader.LoadMod(modFolder, typeof(MFHediffDefOf).Assembly);
var proto = MFHediffDefOf.MFProtoBodypart;
var cured = MFHediffDefOf.MFCuredBodypart;
var bastion = MFHediffDefOf.MFBastionHigh;

BodyPartRecord Part(string label, params BodyPartRecord[] parts)
{
    var part = new BodyPartRecord { label = label };
    part.parts.AddRange(parts);
    return part;
}

var leftArm = Part("left arm", Part("left hand"));
var rightArm = Part("right arm", Part("right hand"));
var head = Part("head", Part("brain"));
var torso = Part("torso", leftArm, rightArm, head);

var pawn = new Pawn();
var hediffs = pawn.health.hediffSet.hediffs;
// Proto goes on the left arm and on every child part. The right hand and brain also carry proto,
// but under bastion and cured.
foreach (var (part, def) in new[] { (leftArm, proto), (leftArm.parts[0], proto), (rightArm, bastion),
    (rightArm.parts[0], proto), (head, cured), (head.parts[0], proto) })
{
    // Added straight to the list, so PostAdd is not called on these hediffs.
    hediffs.Add(HediffMaker.MakeHediff(def, pawn, part));
}

void Print(string call, IEnumerable<string> results) => Console.WriteLine($"{call}: {string.Join(", ", results)}");
Print("hediffs", hediffs.Select(hediff => $"{hediff.Part.label} {hediff.def.defName}"));
Print("proto", pawn.GetFirstMatchingBodyparts(torso, proto).Select(part => part.label));
// Passes bastion as an excluded def, so a right arm carrying it should be neither yielded nor
// searched below.
Print("proto, except bastion", pawn.GetFirstMatchingBodyparts(torso, proto, bastion).Select(part => part.label));
// The predicate also excludes any part with a cured hediff, on top of bastion.
Print("proto, except bastion or cured (predicate)",
    pawn.GetFirstMatchingBodyparts(torso, proto, bastion, hediff => hediff.def == cured).Select(part => part.label));
Print("proto, except [bastion, cured]",
    pawn.GetFirstMatchingBodyparts(torso, proto, new[] { bastion, cured }).Select(part => part.label));
Print("any of [bastion, cured]", pawn.GetFirstMatchingBodyparts(torso, new[] { bastion, cured }).Select(part => part.label));
// Swaps each proto in the whole torso subtree for a new cured hediff at the same list index.
pawn.ReplaceHediffFromBodypart(torso, proto, cured);
Print("after replacing proto with cured", hediffs.Select(hediff => $"{hediff.Part.label} {hediff.def.defName}"));
