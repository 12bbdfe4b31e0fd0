/*
 * Defines ModeEnum with five values; declaration order numbers them 0 to 4.
 */
namespace CONTEST.Model
{
    public enum ModeEnum
    {
        Ssb, Cw, Rtty, Am, Fm
    }
}
