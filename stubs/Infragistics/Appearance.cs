// Stand-in for the Infragistics.Win part of the commercial Infragistics grid library,
// which no registry serves here: only the members that CONTEST calls.
namespace Infragistics.Win
{
    using System.Drawing;

    public enum DefaultableBoolean
    {
        Default,
        True,
        False
    }

    public class Appearance
    {
        public Color BackColor { get; set; }
    }
}
