/*
 * Renders one numeric GSI word as text. ToString scales Data to a whole number using Units and
 * builds a four-character information field from EmptyInformation, setting position 3 from the
 * unit and position 2 from InputMode. A non-empty Information replaces that field. The digits are
 * left-padded to 8 or 16 characters according to Format, and the result is the two-digit WI, the
 * field, the sign and the digits, followed by a space.
 */
using System;

using System.Globalization;

namespace Formats.GSI
{
    public class NumericGSI : BlockGSI
    {
        #region Enumeraciones

        public enum ImputMode
        {
            Unknown = 0,
            Intrument,
            Manual,
            HzCorrectionOn,
            HzCorrectionOff,
            Result
        }

        public enum Unit
        {
            None = 0,
            Meter_mm,
            Meter_dmm,
            Meter_cmm,
            Foot,
            Foot2,
            Gon,
            Decimal,
            Sexagesimal,
            Mil
        }

        #endregion

        #region Campos

        const string SignPositive = "+";
        const string SignMinus = "-";

        const string NAN = "NON";

        double _Data;

        Unit _Units;
        ImputMode _InputMode;

        #endregion

        #region Propiedades

        public
        double Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// Returns 0 for NaN and for zero, -1 or 1 otherwise; ToString writes '+' for both 0 cases.
        /// </summary>
        [CLSCompliant(false)]
        public
        SByte Sign
        {
            get
            {
                if (double.IsNaN(_Data))
                    return 0;
                else
                    return (sbyte)Math.Sign(_Data);
            }
        }

        public
        Unit Units
        {
            get { return _Units; }
            set { _Units = value; }
        }

        public
        ImputMode InputMode
        {
            get { return _InputMode; }
            set { _InputMode = value; }
        }

        #endregion

        #region Constructores

        /// <summary>
        /// With Units left at None, Data is written rounded to an integer without scaling.
        /// </summary>
        public
        NumericGSI(byte wi, double data)
        {
            WI = wi;
            Units = Unit.None;
            Data = data;
        }

        public
        NumericGSI(byte wi, Unit units, double data)
            : this(wi, data)
        {
            _Units = units;
        }

        #endregion

        #region BlockGSI

        public override string ToString()
        {
            string StringValue = string.Empty, StringSign = string.Empty;
            string StringInfo = string.Empty;
            // EmptyInformation needs at least four characters, since positions 2 and 3 are
            // overwritten below.
            char[] CharInfo = EmptyInformation.ToCharArray();
            
            if (!double.IsNaN(_Data))
            {
                ulong UnitValue = 0;

                // Para cambiar la StringValue se calcula el valor en las unidades correspondientes 
                // adecuándose el campo Information, luego se busca la cadena del nuevo valor en la
                // cultura adecuada.
                switch (Units)
                {
                    case Unit.Meter_mm:
                        CharInfo[3] = '0';
                        // Example: 12.3456 m gives Round(12345.6) = 12346; the sign is dropped by
                        // Abs and carried in StringSign instead. Math.Round sends exact halves to
                        // the even neighbour, so 0.0025 m gives 2.
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data * 1000));
                        break;

                    case Unit.Foot:
                        CharInfo[3] = '1';
                        // Same thousandths scale as Meter_mm; only the unit digit differs.
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data * 1000));
                        break;

                    case Unit.Meter_dmm:
                        CharInfo[3] = '6';
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data * 10000));
                        break;

                    case Unit.Meter_cmm:
                        CharInfo[3] = '8';
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data * 100000));
                        break;

                    case Unit.Foot2:
                        CharInfo[3] = '7';
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data * 10000));
                        break;

                    case Unit.None:
                        CharInfo[3] = '.'; //Unused
                        UnitValue = (ulong)Math.Abs(Math.Round(_Data));
                        break;

                    default:
                        // Gon, Decimal, Sexagesimal and Mil have no case and reach this throw
                        // whenever Data is not NaN.
                        throw new NotSupportedException();
                }

                StringValue = UnitValue.ToString();
                StringSign = (Sign >= 0 ? SignPositive : SignMinus);
            }
            else
            {
                // NaN skips the unit switch, so any unit is accepted and position 3 keeps the
                // EmptyInformation character.
                StringValue = NAN;
                StringSign = SignPositive;
            }
            
            // Unknown has no case, so position 2 keeps the EmptyInformation character.
            switch (_InputMode)
            {
                case ImputMode.Intrument:
                    CharInfo[2] = '0';
                    break;
                case ImputMode.Manual:
                    CharInfo[2] = '1';
                    break;
                case ImputMode.HzCorrectionOn:
                    CharInfo[2] = '2';
                    break;
                case ImputMode.HzCorrectionOff:
                    CharInfo[2] = '3';
                    break;
                case ImputMode.Result:
                    CharInfo[2] = '4';
                    break;
            }

            // A set Information is used as given and not padded, so one shorter than four
            // characters makes the word shorter.
            if (!string.IsNullOrEmpty(Information))
            {
                StringInfo = Information;
                if (StringInfo.Length>4)
                    throw new ArgumentOutOfRangeException("Information", ExceptionMsg.InformationTooLarge);
            }
            else
                StringInfo = new string(CharInfo);

            // PadLeft never truncates: 12346 in GSI8 becomes "00012346", and NaN becomes
            // "00000NON".
            StringValue = StringValue.PadLeft(
                  Format == DataLeng.GSI8
                ? 8
                : 16,
                  '0');
            
            // Example: 123456789 digits in GSI8 exceed 8 and throw; GSI16 allows up to 16.
            if ((Format == DataLeng.GSI8 && StringValue.Length > 8) ||
                StringValue.Length > 16)
                throw new ArgumentOutOfRangeException(
                    "Data",
                    ExceptionMsg.NumberTooLarge);

            // D2 writes WI with at least two digits, e.g. 5 becomes "05".
            return 
                string.Format(
                    "{0:D2}{1}{2}{3} ", 
                    WI, StringInfo, StringSign, StringValue);
        }

        #endregion
    }
}
