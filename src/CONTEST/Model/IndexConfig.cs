using System;

namespace CONTEST.Model
{
    // zmienne zw. z indeksowaniem obiektów 

    public class IndexConfig
    {
        public readonly bool Time;          // Czy zawodnik sprawdzał czas operacji na poszczególnych stacjach
        public readonly bool Call;          // Czy zawodnik sprawdzał znaki wezwania
        public readonly bool Band;          // Czy zawodnik sprawdzał pasmo

        public readonly int TimeDelta;      // Ile minut zawodnik miał na sprawdzenie, czy stacja obsługiwała stację w tym samym czasie

        /// <summary>
        /// Parameter order is time, timeDelta, call, band, unlike the field order, so keep this in
        /// mind when passing values positionally.
        /// </summary>
        public IndexConfig( bool time, Int32 timeDelta, bool call, bool band )
        {
            Time = time;
            TimeDelta = timeDelta;
            Call = call;
            Band = band;
        }
    }
}
