/*
 * Fills a new SpriteManager's empty public array and list fields with placeholder entries found by
 * reflection. Every filled field gets as many entries as Names.CardNames has names: white for
 * colours, a component on an inactive prefab for behaviours, and for other engine assets whatever
 * Resources.Load finds under Art/<field name>/<index>. Fields that already hold entries keep them,
 * and so do fields of any other element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// The art that SpriteManager's lists hold in the scene (sprites by card id, rarity, kingdom,
    /// tier, rune, emote...), as blank assets: every list gets an entry at each index the rules can
    /// ask for, so the menus index them as they would the real art.
    /// </summary>
    public static class ArtSet
    {
        public static SpriteManager Build()
        {
            GameObject art = new GameObject("SpriteManager");
            SpriteManager sprites = art.AddComponent<SpriteManager>();
            Transform prefabs = null;
            // One entry per card name for every field, whatever that field is indexed by.
            int count = Names.CardNames.Length;

            foreach (FieldInfo field in typeof(SpriteManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
                if (!type.IsArray && !isList)
                {
                    continue;
                }
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // A field that already holds an array or list with at least one entry is left as
                // it is; null or empty fields get filled.
                ICollection current = field.GetValue(sprites) as ICollection;
                if (current != null && current.Count > 0)
                {
                    continue;
                }

                // Lists start empty and grow by Add, while arrays are made at full length and
                // filled by index.
                IList entries = isList ? (IList)Activator.CreateInstance(type) : Array.CreateInstance(item, count);
                for (int i = 0; i < count; i++)
                {
                    object entry;
                    if (item == typeof(Color))
                    {
                        entry = Color.white;
                    }
                    else if (typeof(MonoBehaviour).IsAssignableFrom(item))
                    {
                        // The holder is made once, on the first behaviour field, and stays
                        // inactive so that no prefab's component runs.
                        if (prefabs == null)
                        {
                            GameObject holder = new GameObject("Prefabs");
                            holder.SetActive(false);
                            holder.transform.SetParent(art.transform, false);
                            prefabs = holder.transform;
                        }
                        GameObject prefab = new GameObject(field.Name + i, typeof(RectTransform));
                        prefab.transform.SetParent(prefabs, false);
                        entry = prefab.AddComponent(item);
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(item))
                    {
                        // For a field x and index 3, this loads Art/x/3 as the field's element
                        // type.
                        entry = Resources.Load("Art/" + field.Name + "/" + i, item);
                    }
                    else
                    {
                        // Other element types, such as a plain struct or a string, get no blank
                        // entries here, so the field keeps its value.
                        entries = null;
                        break;
                    }
                    if (isList)
                    {
                        entries.Add(entry);
                    }
                    else
                    {
                        entries[i] = entry;
                    }
                }
                if (entries != null)
                {
                    field.SetValue(sprites, entries);
                }
            }
            return sprites;
        }
    }
}
