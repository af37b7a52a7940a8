using System;


namespace Formats.GSI
{
    /// <summary>
    /// Container for Blocks that conform a Line
    /// </summary>
    public abstract class BlockGSI
    {
        public const string EmptyInformation = "....";

        #region Exceptions Text
        /// <summary>
        /// Message texts used by the block ToString methods.
        /// </summary>
        protected struct ExceptionMsg
        {
            public const string NumberTooLarge = "Data record contains number too large to record in the current format.";
            public const string InformationTooLarge = "Information string is greater than 4 chars";
        }
        #endregion

        #region Private & Protected Members
        private byte _WI;
        private string _Information = string.Empty;
        private DataLeng _Format = DataLeng.GSI16;
        #endregion

        #region Public Properties
        /// <summary>
        /// Get or set the GSI format char length
        /// </summary>
        public DataLeng Format
        {
            get { return this._Format; }
            set { this._Format = value; }
        }
        /// <summary>
        /// Get or set the Word Index value
        /// </summary>
        public byte WI
        {
            get { return _WI; }
            set { _WI = value; }
        }
        /// <summary>
        /// Get or set an additional identifier that qualifies the item recorded
        /// </summary>
        public string Information
        {
            get { return _Information; }
            set { _Information = value; }
        }
        #endregion

        #region Protected Constructors
        /// <summary>
        /// Protected, so only derived block types can be built.
        /// </summary>
        protected BlockGSI()
        {
        }
        #endregion

        #region Data lenght types
        /// <summary>
        /// GSI8 pads data to 8 characters and GSI16 to 16.
        /// </summary>
        public enum DataLeng { GSI8, GSI16 };
        #endregion
    }
}
