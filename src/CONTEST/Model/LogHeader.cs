/*
 * Plain holder for a log's header fields as settable strings, with Operators as a list created
 * empty for callers to fill directly.
 */
namespace CONTEST.Model
{
    using System.Collections.Generic;

    public class LogHeader
    {
        public string Contest { get; set; }
        public string Callsign { get; set; }
        public string CategoryOperator { get; set; }
        public string CategoryBand { get; set; }
        public string CategoryPower { get; set; }
        public string CategoryOverlay { get; set; }
        public List<string> Operators = new List<string>();
        public string Location { get; set; }
        public string Club { get; set; }
        public string CreatedBy { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Soapbox { get; set; }
    }
}
