/*
 * Declares one read-only string property, Value, which returns an empty string.
 */
namespace CONTEST.Utilities
{
    public class SimplePropertyDescriptor
    {
        public string Value 
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
