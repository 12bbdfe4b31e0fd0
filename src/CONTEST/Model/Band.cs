/*
 * Wraps an integer frequency, and equality and hashing go through its text. Values above 1000 are
 * integer-divided by 1000, so Band(14250) and Band(14) both print "14" and compare equal.
 */
namespace CONTEST.Model
{
    public class Band
    {
        private int _freq;

        #region Constructor
        public Band() { }
        public Band(string f) { _freq = int.Parse(f); }
        public Band(int f) { _freq = f; }
        #endregion

        #region Utilities
        public override bool Equals(object obj)
        {
            return obj != null && obj.ToString() == ToString();
        }
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        public override string ToString()
        {
            return _freq > 1000 ? (_freq / 1000).ToString() : _freq.ToString();
        }
        #endregion
    }
}
