/*
 * Keeps lists of value objects sized to a count, and builds the names and labels for their
 * numbered entries. ConnectListToCounter sizes a list from a counter value object once at the
 * start and again after every ValueSet on it. The resizing itself is done by UpdateListLength,
 * which grows the list with objects from a creator such as the one GetValueObjectCreator returns.
 * LocalizePrefix turns such a numbered key back into a label taken from a resource manager.
 */
using LogicModule.ObjectModel.TypeSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace fenrania.logic.Selsatia
{
    public static class OwnListHelpers
    {
        public static void UpdateListLength<T>(IList<T> list, int newCount, Func<int, IValueObject> creator, EventHandler<ValueChangedEventArgs> handler = null) where T : IValueObject
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }

            // A positive diff appends the missing indices, each created by creator with the index
            // it will occupy. Otherwise the else branch runs -diff times, so a diff of zero
            // changes nothing.
            int diff = newCount - list.Count;

            if (diff > 0)
            {
                for (int i = list.Count; i < newCount; i++)
                {
                    var item = (T)creator(i);
                    if (handler != null)
                    {
                        item.ValueSet += handler;
                    }
                    list.Add(item);
                }
            }
            else
            {
                // Counts i from 0 down to diff, so diff -2 removes two items, each time the
                // current last one. The handler is detached from each dropped item.
                for (int i = 0; i > diff; i--)
                {
                    var item = list[list.Count - 1];
                    if (handler != null)
                    {
                        item.ValueSet -= handler;
                    }
                    list.Remove(item);
                }
            }
        }

        public static void ConnectListToCounter<T>(IList<T> list, ValueObject<int> countParameter, Func<int, IValueObject> creator,
                                    EventHandler<ValueChangedEventArgs> handler,
                                    Action listLengthChangedCallback = null) where T : IValueObject
        {
            if (countParameter == null)
            {
                throw new ArgumentNullException("countParameter");
            }

            UpdateListLength(list, countParameter, creator, handler);

            // The subscription stays attached to countParameter, so the list follows every later
            // set. The callback runs after those later resizes only, not after the first sizing
            // above.
            countParameter.ValueSet += (s, e) =>
            {
                UpdateListLength(list, countParameter, creator, handler);

                if (listLengthChangedCallback != null)
                {
                    listLengthChangedCallback();
                }
            };
        }

        [CLSCompliant(false)]
        public static Func<int, IValueObject> GetValueObjectCreator(this ITypeService typeService, string portType, string prefix, bool? defaultValue = default(bool?))
        {
            // Names are 1-based and culture-invariant: prefix "Input" with index 0 gives "Input1".
            return index => typeService.CreateValueObject(portType, prefix + (index + 1).ToString(CultureInfo.InvariantCulture), defaultValue);
        }

        public static string LocalizePrefix(this ResourceManager resourceManager, CultureInfo culture, string prefix, string key)
        {
            if (!key.StartsWith(prefix))
            {
                return null;
            }

            string suffix = key.Substring(prefix.Length);

            var resource = resourceManager.GetString(prefix, culture);
            if (resource == null)
            {
                return null;
            }

            // A resource that ends in a space is joined directly; otherwise one space is inserted.
            // Key "Value3" with prefix "Value" yields "Value 3" from either "Value " or "Value".
            if (resource.EndsWith(" "))
            {
                return resource + suffix;
            }

            return string.Format("{0} {1}", resource, suffix);
        }
    }
}
