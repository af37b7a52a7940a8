// Stand-in for the SWDC library: only the members that Formats uses.
using System;

namespace SWDC
{
    /// <summary>
    /// Event data that a handler can cancel, or change through Data.
    /// </summary>
    public class CancelEventArgs<T> : EventArgs
    {
        #region Private Members
        private bool _Cancel;
        private T _Data;
        #endregion

        #region Public Properties
        /// <summary>
        /// Set by a handler to stop the action the event announces.
        /// </summary>
        public bool Cancel { get { return _Cancel; } set { _Cancel = value; } }

        /// <summary>
        /// The data the action works on; a handler may replace it.
        /// </summary>
        public T Data { get { return _Data; } set { _Data = value; } }
        #endregion

        #region Constructors
        public CancelEventArgs(T data)
        {
            _Data = data;
        }
        #endregion
    }
}
