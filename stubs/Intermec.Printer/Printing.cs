// Stand-in for the label printer's print engine and configuration (printer SDK). Not the real
// device: a printed label and each parameter set are written to standard output as text.
using System;
using System.Collections.Generic;
using System.IO;

namespace Intermec.Printer
{
    public enum State
    {
        NoError = 0,
        ImageNotLoaded = 1
    }

    public enum CharacterEncoding
    {
        Windows_1252
    }

    public class Configuration : IDisposable
    {
        public void SetParameter(string strName, string strValue)
        {
            Console.WriteLine("Set parameter: " + strName + " = " + strValue);
        }

        public void Dispose()
        {
        }
    }

    public class PrintControl : IDisposable
    {
        /// <summary>
        /// Writes the label, one line an object, and returns NoError. A label whose image file
        /// can't be loaded is not printed.
        /// </summary>
        public State PrintFeed(Drawing drawing, int intCopies)
        {
            foreach (Drawing.Base item in drawing.DrawingObjects)
            {
                if (item is Drawing.Image && !File.Exists(item.Data))
                    return State.ImageNotLoaded;
            }
            string strLabel = "+-- label, copies: " + intCopies + Environment.NewLine;
            foreach (Drawing.Base item in drawing.DrawingObjects)
            {
                // Height, slant, bar width, human-readable text, encoding and partial rendering
                // are kept here but never reach the output, while the real print engine renders a
                // label with them.
                strLabel += "| " + item.Kind + " at " + item.X + "," + item.Y + " " + item.Direction + " " + item.Alignment + ": " + item.Data + Environment.NewLine;
            }
            Console.Write(strLabel + "+--" + Environment.NewLine);
            return State.NoError;
        }

        public void Dispose()
        {
        }
    }

    public class Drawing : IDisposable
    {
        public enum Rotation
        {
            Rotate0,
            Rotate270
        }

        public enum Alignment
        {
            BottomLeft,
            BottomMiddle,
            CenterLeft
        }

        public bool PartialRendering { get; set; }
        public List<Base> DrawingObjects { get; set; }

        public Drawing()
        {
            DrawingObjects = new List<Base>();
        }

        public static Drawing operator +(Drawing drawing, Base item)
        {
            drawing.DrawingObjects.Add(item);
            return drawing;
        }

        public void Clear()
        {
            DrawingObjects.Clear();
        }

        public void Dispose()
        {
        }

        #region Drawing objects

        public abstract class Base
        {
            protected Base(int intX, int intY, string strKind)
            {
                X = intX;
                Y = intY;
                Kind = strKind;
            }

            public int X { get; set; }
            public int Y { get; set; }
            public string Kind { get; set; }
            public string Data { get; set; }
            public int Height { get; set; }
            public Rotation Direction { get; set; }
            public Alignment Alignment { get; set; }
        }

        public class Text : Base
        {
            public Text(int intX, int intY, string strFontName) : base(intX, intY, "Text " + strFontName)
            {
            }

            public bool PartialRendering { get; set; }
            public CharacterEncoding CharacterEncoding { get; set; }
            public int Slant { get; set; }
        }

        public class Barcode : Base
        {
            public Barcode(int intX, int intY, string strSymbology) : base(intX, intY, "Barcode " + strSymbology)
            {
                Text = new HumanReadable();
            }

            public int BarWidthWide { get; set; }
            public HumanReadable Text { get; private set; }

            public class HumanReadable
            {
                public bool Enabled { get; set; }
            }
        }

        public class Image : Base
        {
            public Image(int intX, int intY, string strFileName) : base(intX, intY, "Image")
            {
                Data = strFileName;
            }
        }

        #endregion
    }
}
