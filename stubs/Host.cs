// A plain stand-in for the host game's assembly, which can't be had here. It holds only the
// members the mod calls, written from those calls, and the host's part of loading a mod: reading
// its HediffDefs from Defs/ and binding the [DefOf] fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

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
        public Type hediffClass = typeof(Hediff);
    }

    public class BodyPartRecord
    {
        public string label;
        public List<BodyPartRecord> parts = new List<BodyPartRecord>();
    }

    public struct DamageInfo
    {
    }

    public class Hediff
    {
        public HediffDef def;
        public BodyPartRecord Part;

        public virtual void PostAdd(DamageInfo? dinfo)
        {
        }

        public virtual void PostRemoved()
        {
        }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        // The stand-in keeps no caches, so there is nothing to dirty.
        public void DirtyCache()
        {
        }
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
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.Part = part;
            return hediff;
        }
    }

    public static class ModLoader
    {
        /// <summary>
        /// Reads every HediffDef in the XML files under modFolder/Defs, then sets each static
        /// HediffDef field of every [DefOf] class in modAssembly to the def named like the field.
        /// </summary>
        public static void LoadMod(string modFolder, Assembly modAssembly)
        {
            var defs = Directory.GetFiles(Path.Combine(modFolder, "Defs"), "*.xml", SearchOption.AllDirectories)
                .SelectMany(file => XDocument.Load(file).Root.Elements("HediffDef"))
                .Select(element => new HediffDef { defName = (string)element.Element("defName") })
                .ToDictionary(def => def.defName);

            var defOfTypes = modAssembly.GetTypes().Where(type => type.IsDefined(typeof(RimWorld.DefOfAttribute), false));
            var fields = defOfTypes.SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(field => field.FieldType == typeof(HediffDef));
            foreach (var field in fields)
            {
                if (!defs.TryGetValue(field.Name, out var def))
                {
                    throw new InvalidOperationException(
                        $"{field.DeclaringType.FullName}.{field.Name}: no HediffDef with defName {field.Name} under {modFolder}/Defs");
                }
                field.SetValue(null, def);
            }
        }
    }
}
