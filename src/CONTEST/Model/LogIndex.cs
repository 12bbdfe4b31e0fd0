/*
 * Indexes DataRowQso records by themselves in a MultiMap, so a lookup with one record returns
 * every stored record whose key compares equal to it. The list constructor wraps each source row
 * in a new DataRowQso built with the given config before adding it.
 */
using System;
using System.Collections.Generic;
using CONTEST.Collection;

namespace CONTEST.Model
{
    // Kolekcja indeksowa

    public class LogIndex
    {
        private readonly MultiMap<DataRowQso, DataRowQso> Index = new MultiMap<DataRowQso, DataRowQso>();

        public LogIndex()
        {
        }

        public LogIndex( List<DataRowQso> list, DataRowIndexConfig config )
        {
            Index.Clear();
            for ( Int32 idx = 0; idx < list.Count; idx++ )
            {
                DataRowQso newQso = new DataRowQso( list[idx].Row, false, config );

                Index.Add( newQso, newQso );
            }
        }

        public void Add( DataRowQso q )
        {
            Index.Add( q, q );
        }

        /// <summary>
        /// The lookup is deferred until enumeration, and an unmatched key yields nothing.
        /// </summary>
        public IEnumerable<DataRowQso> this[DataRowQso key]
        {
            get
            {
                foreach ( DataRowQso q in Index[key] )
                {
                    yield return q;
                }
            }
        }

        public void Clear() { Index.Clear(); }
    }
}
