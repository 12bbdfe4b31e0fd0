/*
 * Groups any number of values under each key, keeping them in insertion order in a per-key list
 * held by a dictionary. Add creates a key's list on first use and appends to it afterwards, and
 * Keys exposes the dictionary's keys.
 */
using System.Collections.Generic;

namespace CONTEST.Collection
{
    // Kolekcja (lista) list, tworzy nowy element tablicy, gdy nowy klucz

    public class MultiMap<TK, TV>
    {
        private readonly Dictionary<TK, List<TV>> _dictionary = new Dictionary<TK, List<TV>>();

        public void Add( TK key, TV value )
        {
            List<TV> list;
            // Key matching follows TK's Equals and GetHashCode, and a null key makes TryGetValue
            // throw.
            if ( _dictionary.TryGetValue( key, out list ) )
            {
                list.Add( value );
            }
            else
            {
                _dictionary[ key ] = new List<TV> { value };
            }
        }
      
        /// <summary>
        /// As an iterator, the lookup runs only when the result is enumerated; an absent key gives
        /// an empty sequence, not an exception.
        /// </summary>
        public IEnumerable<TV> this[TK key]
        {
            get 
            { 
                List<TV> list;
                if ( _dictionary.TryGetValue( key, out list ) )
                {
                    foreach ( TV val in list )
                    {
                        yield return val;
                    }
                }
            }
        }

        public IEnumerable<TK> Keys
        {
            get
            {
                return _dictionary.Keys;
            }
        }

        public void Clear()        
        {
             _dictionary.Clear() ;
        }
    }
}
