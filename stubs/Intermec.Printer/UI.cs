// Stand-in for the label printer's display and keypad (printer SDK). Not the real device: the
// display writes its text lines to standard output whenever they change, and the keypad reads one
// key code a line from standard input. Timers and key presses run on the thread that calls Run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Intermec.Printer.UI
{
    public struct Color
    {
        /// <summary>
        /// The components are dropped in this stub, while a real colour keeps them.
        /// </summary>
        public Color(int intRed, int intGreen, int intBlue, int intAlpha)
        {
        }
    }

    public class Canvas : IDisposable
    {
        #region Variables

        private static readonly List<Timer> m_lstTimers = new List<Timer>();
        private readonly List<Text> m_lstTexts = new List<Text>();
        private string m_strShown = null;
        private volatile bool m_blnRunning;

        #endregion

        public int Width { get { return 320; } }
        public int Height { get { return 240; } }

        /// <summary>
        /// Only Text items are kept; lines, rectangles and anything else are dropped here, while
        /// the real canvas draws them.
        /// </summary>
        public static Canvas operator +(Canvas canvas, object objItem)
        {
            if (objItem is Text)
                canvas.m_lstTexts.Add((Text)objItem);
            return canvas;
        }

        /// <summary>
        /// Fires the keypad's key presses and the due timers until Exit is called.
        /// </summary>
        public void Run()
        {
            m_blnRunning = true;
            while (m_blnRunning)
            {
                Keypad.RaisePendingKeys();
                foreach (Timer timer in m_lstTimers.ToArray())
                {
                    timer.TickIfDue();
                }
                Refresh();
                Thread.Sleep(10);
            }
            Refresh();
        }

        public void Exit()
        {
            m_blnRunning = false;
        }

        public void Refresh()
        {
            string strScreen = "";
            foreach (Text text in m_lstTexts)
            {
                strScreen += "| " + text.Data + Environment.NewLine;
            }
            if (strScreen != m_strShown)
            {
                m_strShown = strScreen;
                Console.Write("+-- display" + Environment.NewLine + strScreen + "+--" + Environment.NewLine);
            }
        }

        public void Dispose()
        {
        }

        #region Display items

        public class Text
        {
            /// <summary>
            /// Only the text is kept; position, font, size and colour play no part in this stub's
            /// output, while the real display draws the text with them.
            /// </summary>
            public Text(int intX, int intY, string strData, string strFontName, int intFontSize, Color color)
            {
                Data = strData;
            }

            public string Data { get; set; }
        }

        public class Line
        {
            public Line(int intX1, int intY1, int intX2, int intY2, Color color)
            {
            }
        }

        public class Rectangle
        {
            public Rectangle(int intX, int intY, int intWidth, int intHeight, Color color)
            {
            }
        }

        #endregion

        #region Timer

        public delegate void TimerEventHandler(object sender, TimerEventArgs e);

        public class TimerEventArgs : EventArgs
        {
        }

        public class Timer : IDisposable
        {
            private bool m_blnEnabled;
            private DateTime m_dtDue;

            public event TimerEventHandler Tick;

            public Timer()
            {
                m_lstTimers.Add(this);
            }

            /// <summary>
            /// Milliseconds between ticks.
            /// </summary>
            public int Interval { get; set; }

            public bool Enabled
            {
                get { return m_blnEnabled; }
                set
                {
                    if (value && !m_blnEnabled)
                        m_dtDue = DateTime.Now.AddMilliseconds(Interval);
                    m_blnEnabled = value;
                }
            }

            public void Start()
            {
                Enabled = true;
            }

            public void Stop()
            {
                Enabled = false;
            }

            internal void TickIfDue()
            {
                if (m_blnEnabled && DateTime.Now >= m_dtDue)
                {
                    m_dtDue = DateTime.Now.AddMilliseconds(Interval);
                    if (Tick != null)
                        Tick(this, new TimerEventArgs());
                }
            }

            public void Dispose()
            {
                m_blnEnabled = false;
                m_lstTimers.Remove(this);
            }
        }

        #endregion
    }

    public class Keypad : IDisposable
    {
        private static readonly ConcurrentQueue<int> m_queKeys = new ConcurrentQueue<int>();
        private static readonly List<Keypad> m_lstKeypads = new List<Keypad>();

        public delegate void KeyEventHandler(object o, KeyEventArgs e);

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(char chrKey)
            {
                KeyChar = chrKey;
            }

            public char KeyChar { get; private set; }
        }

        public event KeyEventHandler KeyUp;

        /// <summary>
        /// Reads key codes from standard input, one a line. Other lines are passed over, and the
        /// end of input ends the reading.
        /// </summary>
        public Keypad()
        {
            m_lstKeypads.Add(this);
            Thread thread = new Thread(() =>
            {
                string strLine;
                while ((strLine = Console.In.ReadLine()) != null)
                {
                    int intKey;
                    if (int.TryParse(strLine.Trim(), out intKey))
                        m_queKeys.Enqueue(intKey);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal static void RaisePendingKeys()
        {
            int intKey;
            while (m_queKeys.TryDequeue(out intKey))
            {
                foreach (Keypad keypad in m_lstKeypads.ToArray())
                {
                    if (keypad.KeyUp != null)
                        keypad.KeyUp(keypad, new KeyEventArgs((char)intKey));
                }
            }
        }

        public void Dispose()
        {
            m_lstKeypads.Remove(this);
        }
    }
}
