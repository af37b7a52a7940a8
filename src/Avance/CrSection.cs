using System;
using System.Collections.Generic;
using System.IO;

namespace Formats.Avance
{
    /// <summary>
    /// Sección transversal.
    /// </summary>
    public class CrSection
    {
        const char TaludMark = 'T';
        const char CunetaMark = 'C';
        const char SubrasanteMark = 'S';
        const char RasanteMark = 'R';

        double _Chainage;

        /// <summary>
        /// Abscisa longitudinal.
        /// </summary>
        public Double Chainage
        {
            get { return _Chainage; }
        }

        /// <summary>
        /// Talud.
        /// </summary>
        public IList<Point> Talud
        {
            get { return _Talud; }
        }

        /// <summary>
        /// Cuneta.
        /// </summary>
        public IList<Point> Cuneta
        {
            get { return _Cuneta; }
        }

        /// <summary>
        /// Subrasante.
        /// </summary>
        public IList<Point> Subrasante
        {
           get {return _Subrasante; }
        }

        /// <summary>
        /// Rasante.
        /// </summary>
        public IList<Point> Rasante
        {
           get { return _Rasante; }
        }

        /// <summary>
        /// Número de puntos en total.
        /// </summary>
        public int Count
        { get { return _Talud.Count + _Cuneta.Count + _Subrasante.Count + _Rasante.Count; } }

        IList<Point> _Talud = new List<Point>();
        IList<Point> _Cuneta = new List<Point>();
        IList<Point> _Subrasante = new List<Point>();
        IList<Point> _Rasante = new List<Point>();

        public CrSection(double chainage)
        {
            _Chainage = chainage;
        }

        public CrSection(BinaryReader reader)
        {
            FromStream(reader);
        }

        /// <summary>
        /// Lectura desde un flujo binario.
        /// </summary>
        /// <param name="reader"></param>
        public void FromStream(BinaryReader reader)
        {
            // Carga de la abscisa
            _Chainage = reader.ReadDouble();

            // Carga del número de puntos
            reader.ReadInt32();

            // Carga del talud lateral
            ReadLayer(_Talud, reader);
            
            // Carga de la cuneta
            ReadLayer(_Cuneta, reader);

            // Carga de la subrasante
            ReadLayer(_Subrasante, reader);

            // Carga de la Rasante
            ReadLayer(_Rasante, reader);
        }

        /// <summary>
        /// Escribe en los flujos binarios pasados.
        /// </summary>
        /// <param name="writerSCT">Flujo binario del archivo binario con los datos de una sección transversal.</param>
        /// <param name="writerSTD">Flujo binario del archivo de índice del archivo de datos.</param>
        public void ToStream(BinaryWriter writerSCT, BinaryWriter writerSTD)
        {
            // Registra la chainage en el archivo binario con los datos de la sección transversal.
            writerSCT.Write(_Chainage);
            // Total of all four layers; the reader skips this value because each layer carries its
            // own count.
            writerSCT.Write(Count);
            writerSTD.Write(_Chainage);
            // The index stores the position after chainage and count plus one, i.e. one past the
            // first layer mark.
            writerSTD.Write((int)(writerSCT.BaseStream.Position + 1));

            // Registra la clave del talud lateral
            writerSCT.Write(TaludMark);

            // Registra el número de puntos del talud lateral
            WriteLayer(_Talud, writerSCT);

            // Registra la clave de la cuneta
            writerSCT.Write(CunetaMark);
            WriteLayer(_Cuneta, writerSCT);

            // Registra la clave de la subrasante
            writerSCT.Write(SubrasanteMark);
            WriteLayer(_Subrasante, writerSCT);

            // Registra la clave de la rasante
            writerSCT.Write(RasanteMark);
            WriteLayer(_Rasante, writerSCT);
        }

        /// <summary>
        /// Escribe una lista de puntos en el flujo.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="writer"></param>
        static void WriteLayer(IList<Point> list, BinaryWriter writer)
        {
            writer.Write(list.Count);
            foreach (Point p in list)
                p.ToStream(writer);
        }

        /// <summary>
        /// Carga una lista de puntos del flujo.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="reader"></param>
        static void ReadLayer(IList<Point> list, BinaryReader reader)
        {
            // Clearing first makes a second FromStream replace the layer rather than append to it.
            list.Clear();
            // Skips the layer's mark that ToStream writes before its count.
            reader.ReadChar();
            // A zero count leaves the layer empty; a negative count adds no points.
            int totPts = reader.ReadInt32();

            for (int i = 0; i < totPts; i++ )
                list.Add(new Point(reader));
        }

        public class Point
        {
            /// <summary>
            /// Desplazamiento.
            /// </summary>
            public double Offset
            {
                get { return _Offset; }
            }

            /// <summary>
            /// Altura.
            /// </summary>
            public double Height
            {
                get { return _Height; }
            }

            /// <summary>
            /// Pendiente.
            /// </summary>
            public double Slope
            {
                get { return _Slope; }
            }

            double _Offset;
            double _Height;
            double _Slope;

            /// <summary>
            /// Written and read with each point but not exposed, so it round-trips unchanged;
            /// points built from values write 0.
            /// </summary>
            double _Code;

            public Point(double offset, double height, double slope)
            {
                _Offset = offset;
                _Height = height;
                _Slope = slope;
            }

            public Point(BinaryReader reader)
            {
                FromStream(reader);
            }

            /// <summary>
            /// Carga de los datos de un punto del flujo.
            /// </summary>
            /// <param name="reader"></param>
            public void FromStream(BinaryReader reader)
            {
                // Each point is four doubles, 32 bytes, in this exact order.
                _Offset = reader.ReadDouble();
                _Height = reader.ReadDouble();
                _Slope = reader.ReadDouble();
                _Code = reader.ReadDouble();
            }

            /// <summary>
            /// Volcado de los datos del punto en el flujo.
            /// </summary>
            /// <param name="writer"></param>
            public void ToStream(BinaryWriter writer)
            {
                writer.Write(_Offset);
                writer.Write(_Height);
                writer.Write(_Slope);
                writer.Write(_Code);
            }
        }
    }
}
