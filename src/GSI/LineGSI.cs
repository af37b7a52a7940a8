/*
 * Holds the GSI blocks of one output line and keeps every block's Format equal to the line's own.
 * Blocks pass through AddCore, which stamps them with the line format, and the Format setter
 * restamps all blocks already held. ToString then joins the blocks' strings, putting a leading '*'
 * in front only when the format is GSI16.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections;


namespace Formats.GSI
{
    public class LineGSI : CollectionBase
    {
        const string MarkGSI16 = "*";

        /// <summary>
        /// Changing the format after blocks have been added also changes it on each stored block,
        /// so all blocks are padded to the same width.
        /// </summary>
        public BlockGSI.DataLeng Format
        {
            get { return _Format; }
            set
            {
                _Format = value;
                foreach (BlockGSI Block in List)
                    Block.Format = _Format;
            }
        }

        /// <summary>
        /// Defaults to GSI16, so lines built with the parameterless or params constructors start
        /// with '*'.
        /// </summary>
        BlockGSI.DataLeng _Format = BlockGSI.DataLeng.GSI16;

        #region Constructores

        public
        LineGSI()
            : base()
        { }

        /// <param name="format"></param>
        public
        LineGSI(BlockGSI.DataLeng format)
            : base()
        {
            _Format = format;
        }

        /// <param name="blocks"></param>
        public LineGSI(
            params BlockGSI[] blocks)
            : this()
        {
            // Because this constructor chains to this(), these blocks are always stamped GSI16;
            // set Format afterwards to change them all.
            Add(blocks);
        }

        #endregion

        #region Contenido

        /// <param name="value"></param>
        /// <returns></returns>
        public
        int Add(
            BlockGSI value)
        {
            return AddCore(value);
        }

        /// <param name="blocks"></param>
        public
        void Add(
            params BlockGSI[] blocks)
        {
            foreach (var B in blocks)
            {
                AddCore(B);
            }
        }

        /// <param name="value"></param>
        /// <returns></returns>
        private
        int AddCore(
            BlockGSI value)
        {
            // Whatever format the block had is overwritten, so a block added to two lines keeps
            // the format of the line it was added to last.
            value.Format = this._Format;

            // Returns the index the block was stored at.
            return List.Add(value);
        }

        #endregion

        /// <summary>
        /// Representación en string apta para la escritura en archivos.
        /// Si el formato es GSI16 se añade al principio un carácter de
        /// calve '*'.
        /// </summary>
        /// <returns></returns>
        public
        override string ToString()
        {
            StringBuilder Builder = new StringBuilder();

            if (_Format == BlockGSI.DataLeng.GSI16)
                Builder.Append(MarkGSI16);

            // Blocks are written one after another with no separator here; NumericGSI ends its own
            // text with a space.
            foreach (var Item in List)
                Builder.Append(Item.ToString());

            return Builder.ToString();
        }
    }
}
