/*
 * Snapshots every non-constant static field in the game assembly and the test host assembly at
 * module load, after forcing each type's static constructor; Restore writes the snapshot back.
 * Dictionaries and non-array lists are stored as content copies and refilled into the field's
 * current instance. Other values are assigned back unless the field is readonly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using AlriVex;
using UnityEngine;

namespace Game.Tests
{
    // Puts the static state of the game and the stand-in back as a new process has it, so that each test
    // starts as the program does. Taken once when the tests load; collections keep their instances.
    public static class Statics
    {
        static readonly List<KeyValuePair<FieldInfo, object>> s_Values = new List<KeyValuePair<FieldInfo, object>>();

        [ModuleInitializer]
        internal static void Take()
        {
            foreach (Assembly asm in new[] { typeof(GameManager).Assembly, typeof(Host).Assembly })
                foreach (Type t in asm.GetTypes())
                {
                    // Open generic types have no single set of static fields to read, and their
                    // class constructor cannot be run.
                    if (t.ContainsGenericParameters) continue;
                    // Runs the static constructor first, so the snapshot holds initialized values
                    // and not defaults.
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral) s_Values.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
                }
        }

        /// <summary>
        /// Copies only the top level of a collection, so later changes to it do not reach the
        /// snapshot; arrays and other objects are kept by reference.
        /// </summary>
        static object Copy(object value)
        {
            if (value is IDictionary d) return new Hashtable(d);
            if (value is IList l && !(value is Array)) return new ArrayList(l);
            return value;
        }

        public static void Restore()
        {
            foreach (KeyValuePair<FieldInfo, object> v in s_Values)
            {
                object now = v.Key.GetValue(null);
                if (now is IDictionary d && v.Value is Hashtable h)
                {
                    // Refilling in place keeps the instance that other code may already hold, and
                    // it also works for readonly fields.
                    d.Clear();
                    foreach (DictionaryEntry e in h) d[e.Key] = e.Value;
                }
                else if (now is IList l && !(now is Array) && v.Value is ArrayList a)
                {
                    l.Clear();
                    foreach (object e in a) l.Add(e);
                }
                else if (!v.Key.IsInitOnly) v.Key.SetValue(null, v.Value);
            }
        }
    }
}
