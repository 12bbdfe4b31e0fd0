/*
 * Holds the settings for reading and writing text logs, loaded from XML by Read through
 * XmlSerializer, which fills the public properties and the Properties list. PropertiesIndex turns
 * that list into an array indexed by PropertiesEnum member, giving each record field its column
 * number. GetMapper pairs the current header-field values with fixed numbers 0 to 11.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CONTEST.Model.Config
{
    // Konfiguracja do wczytywania i zapisu logów w formacie tekstowym,
    // w skład konfiguracji wchodzi kodowanie znaków, nagłówek i stopka pliku oraz dopasowanie kolumn.
    
    [Serializable]
    public class InputFileConfig
    {
        /// <summary>
        /// Order matters: PropertiesIndex uses each member's numeric value, 0 for Band up to 8 for
        /// TxNum, as an array slot.
        /// </summary>
        public enum PropertiesEnum
        {
            Band,
            Mode,
            Date,
            Time,
            OwnCall,
            SNum,
            Call,
            RNum,
            TxNum,
        }

        public Dictionary<string, int> GetMapper()
        {
            // The keys are the current property values, so each must be non-null and all must be
            // distinct, or the Dictionary initializer throws.
            return new Dictionary<string, int>
            {
                { CONTEST,      0 },                            // Nazwa konkursu
                
                { CALLSIGN,     1 },                            // Znak operatora
                
                { CATEGORY_OPERATOR, 2 },						// "SINGLE-OP"
				{ CATEGORY_BAND,    3 },						// "SINGLE-BAND"
				{ CATEGORY_POWER,   4 },						// "LOW-POWER"
				{ CATEGORY_OVERLAY, 5 },						// "OVERLAY"

                { CLUB,         6 },

                { CREATED_BY,   7 },
                { EMAIL,        8 },                            // e-mail

                { NAME,         9 },                            // Imię
                { OPERATORS,    10},

                { SOAPBOX,      11}
            };
        }

        public Int32 CodePage { get; set; }                 // Kodowanie znaków
        
        public string LogHeader { get; set; }               // nagłówek pliku
        public string LogFooter { get; set; }               // stopka pliku

        public string CONTEST { get; set; }
        public string CALLSIGN { get; set; }
        public string CATEGORY_OPERATOR { get; set; }
        public string CATEGORY_BAND { get; set; }
        public string CATEGORY_POWER { get; set; }
        public string CATEGORY_OVERLAY { get; set; }
        public string LOCATION { get; set; }
        public string CLUB { get; set; }
        public string CREATED_BY { get; set; }
        public string EMAIL { get; set; }
        public string NAME { get; set; }
        public string ADDRESS { get; set; }
        public string OPERATORS { get; set; }
        public string SOAPBOX { get; set; }

        public List<ColumnIndex>    Properties = new List<ColumnIndex>();

        // W tablicy zwracany jest indeks kolumny dla poszczególnych elementów qsosa

        public Int32[] PropertiesIndex
        {
            get 
            {
                // There is one slot per enum member, nine in all, and a member absent from
                // Properties keeps 0; for example, entries (Call, 3) and (Band, 1) give slot 6 =
                // 3, slot 0 = 1 and 0 everywhere else.
                Int32[] retval = new Int32[Enum.GetValues(typeof(PropertiesEnum)).Length];

                foreach ( ColumnIndex pp in Properties )
	            {
                    // If Properties lists the same column twice, the later entry overwrites the
                    // earlier one.
                    retval[ (Int32)pp.Column ] = pp.Index;
                }

                return retval;
            }
        }

        public static InputFileConfig Read( string fileName )
        {
            XmlSerializer deser = new XmlSerializer( typeof( InputFileConfig ) );

            XmlReaderSettings settings = new XmlReaderSettings();
            // A document that contains a DTD is rejected, and with no resolver no external
            // resources are fetched while parsing.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            using ( System.IO.StreamReader sr = new System.IO.StreamReader( fileName ) )
            using ( XmlReader xr = XmlReader.Create( sr, settings ) )
            {
                return (InputFileConfig)deser.Deserialize( xr );
            }
        }
    }

    public class ColumnIndex
    {
        public InputFileConfig.PropertiesEnum Column;
        public Int32            Index;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create ColumnIndex entries
        /// from XML.
        /// </summary>
        public ColumnIndex() { }

        public ColumnIndex( InputFileConfig.PropertiesEnum column, Int32 index )
        {
            Column = column;
            Index = index;
        }
    }
}
