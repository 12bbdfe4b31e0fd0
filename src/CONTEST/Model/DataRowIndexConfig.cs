using System.Collections.Generic;

namespace CONTEST.Model
{
    public class DataRowIndexConfig
    {
        /// <summary>
        /// Holds only the keys passed in, each set to true.
        /// </summary>
        public Dictionary<string, bool> Included = new Dictionary<string, bool>();

        public int TimeDiff { get; set; }

        // Ustawia indeksowanie, podaje klucze według których sortujemy i ich odstęp czasowy

        public DataRowIndexConfig( int diff, params string[] list )
        {
            TimeDiff = diff;

            foreach ( string k in list )
            {
                // A key repeated in the list makes Dictionary.Add throw.
                Included.Add( k, true );
            }
        }
    }
}
