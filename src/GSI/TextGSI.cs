using System;

namespace Formats.GSI
{
    /// <summary>
    /// A class to hold information about GSI blocks
    /// </summary>
    public class TextGSI : BlockGSI
    {
        #region Private Members
        private string _Data;
        #endregion

        #region Public Properties
        /// <summary>
        /// Get or set the block data
        /// </summary>
        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new GSI block with Word Index and Text
        /// </summary>
        /// <param name="wi">Word Index as described by GSI format</param>
        /// <param name="data">Information Data as described by GSI format</param>
        public TextGSI(byte wi, string data)
        {
            this.WI = wi;
            _Data = data;
        }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            // Pads with leading zeros to the width of the format. Longer text is not cut, so it is
            // rejected below.
            string data = _Data.PadLeft((Format == DataLeng.GSI8 ? 8 : 16), '0');
            if ((Format == DataLeng.GSI8 && data.Length > 8) || data.Length > 16)
                throw new ArgumentOutOfRangeException("Data", data, ExceptionMsg.NumberTooLarge);
            string inform;
            // An empty information part is written as four dots, so every block keeps the same
            // width.
            if (string.IsNullOrEmpty(Information))
                inform = EmptyInformation;
            else
            {
                inform = Information;
                if (inform.Length > 4)
                    throw new ArgumentOutOfRangeException("Information", ExceptionMsg.InformationTooLarge);
            }
            // Block layout: two-digit WI, four information characters, a plus sign, the data, then
            // a space. For example, WI 42 with "HZALIGNM" in GSI16 gives "42....+00000000HZALIGNM
            // ".
            return string.Format("{0:D2}{1}+{2} ", WI, inform, data);
        }
        #endregion
    }
}
