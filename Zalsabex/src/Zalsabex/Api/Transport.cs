using System;
using System.Text;
using System.ComponentModel;

using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
    /// <summary>
    /// Object representing the settings for a zone.
    /// </summary>
    public class ZoneSettings : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler PropertyChanged_private; //event

        LoopState m_Loop;
        bool m_Shuffle;
        bool m_AutoRadio;

        /// <summary>
        /// Loop setting for the zone.
        /// </summary>
        /// <value>The loop setting.</value>
        public LoopState Loop {
            get { return m_Loop; }
            private set {m_Loop = value; }
        }

        /// <summary>
        /// Shuffle setting for the zone.
        /// </summary>
        /// <value>The shuffle setting.</value>
        public bool Shuffle
        {
            get { return m_Shuffle; }
            private set {m_Shuffle = value; }
        }

        /// <summary>
        /// Auto-radio setting for the zone.
        /// </summary>
        /// <value>The auto-radio setting.</value>
        public bool AutoRadio
        {
            get { return m_AutoRadio; }
            private set {m_AutoRadio = value; }
        }

        /// <summary>
        /// Construct from JSON.
        /// </summary>
        public ZoneSettings(JDictionary json)
        {
            Load(json);
        }

        //overwrite current state based on json state
        internal void Load(JDictionary json)
        {
            // An absent or unrecognised loop value leaves Loop as it was, so a partial message
            // keeps the previous mode. On first construction it stays at the default LoopState
            // value.
            String loop = json.GetString("loop");
            if (loop != null)
            {
                if (loop == "loop")
                {
                    Loop = LoopState.Loop;
                }
                else if (loop == "loop_one")
                {
                    Loop = LoopState.LoopOne;
                }
                else if (loop == "disabled")
                {
                    Loop = LoopState.Disabled;
                }
            }

            // Unlike loop, shuffle and auto_radio are always overwritten on every Load.
            Shuffle = json.GetBool("shuffle");
            AutoRadio = json.GetBool("auto_radio");

            // An empty property name in PropertyChangedEventArgs means every property may have
            // changed, so listeners should re-read Loop, Shuffle and AutoRadio together.
            NotifyPropertyChanged("");
        }

        /// <summary>
        /// PropertyChanged event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Explicit add and remove route subscriptions to the private delegate, which
            // NotifyPropertyChanged raises.
            add
            {
                PropertyChanged_private += value;
            }
            remove
            {
                PropertyChanged_private -= value;
            }
        }
        private void NotifyPropertyChanged(String propertyName)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (PropertyChanged_private != null)
            {
                PropertyChanged_private(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Object representing now playing info for a zone.
    /// </summary>
    public class NowPlayingInfo
    {
        private PropertyChangedEventHandler PropertyChanged_private; //event

        /// <summary>
        /// Nullable, so "no position or length given" can be told apart from a value of 0.
        /// </summary>
        int? m_SeekPosition;
        int? m_Length;
        String m_ImageKey;
        String m_OneLine;
        String[] m_TwoLine;
        String[] m_ThreeLine;

        /// <summary>
        /// Seek position.
        /// </summary>
        /// <value>The current seek position.</value>
        public int? SeekPosition
        {
            get { return m_SeekPosition; }
            private set { m_SeekPosition = value; }
        }

        /// <summary>
        /// Length.
        /// </summary>
        /// <value>The length.</value>
        public int? Length
        {
            get { return m_Length; }
            private set { m_Length = value; }
        }

        /// <summary>
        /// Image key to request album artwork.
        /// </summary>
        /// <value>The image key.</value>
        public String ImageKey
        {
            get { return m_ImageKey; }
            private set { m_ImageKey = value; }
        }

        /// <summary>
        /// One line of text that describes the now playing info.
        /// </summary>
        /// <value>The one line.</value>
        public String OneLine
        {
            get { return m_OneLine; }
            private set { m_OneLine = value; }
        }

        /// <summary>
        /// Two lines of text.
        /// </summary>
        /// <value>The two lines.</value>
        public String[] TwoLine
        {
            get { return m_TwoLine; }
            private set { m_TwoLine = value; }
        }

        /// <summary>
        /// Three lines of text.
        /// </summary>
        /// <value>The three lines.</value>
        public String[] ThreeLine
        {
            get { return m_ThreeLine; }
            private set { m_ThreeLine = value; }
        }

        /// <summary>
        /// Construct from JSON.
        /// </summary>
        internal NowPlayingInfo(JDictionary json)
        {
            Load(json);
        }

        //overwrite current state based on json state
        internal void Load(JDictionary json)
        {
            // The optional getters keep these values null when the key is missing. A listener
            // should treat null as unknown, not as zero.
            SeekPosition = json.GetOptInt("seek_position");
            Length = json.GetOptInt("length");
            ImageKey = json.GetOptString("image_key");
            // line1 is read with GetString, but line2 and line3 use GetOptString, so only the
            // first line of each text block is read as required. The casts assume "one_line",
            // "two_line" and "three_line" are JSON objects.
            OneLine = ((JDictionary)json["one_line"]).GetString("line1");
            // TwoLine always has 2 entries and ThreeLine always has 3, so index access is fixed.
            // Later entries may be null when the server sends fewer lines.
            TwoLine = new String[2] {((JDictionary)json["two_line"]).GetString("line1"),((JDictionary)json["two_line"]).GetOptString("line2")};
            ThreeLine = new String[3] { ((JDictionary)json["three_line"]).GetString("line1"), ((JDictionary)json["three_line"]).GetOptString("line2"), ((JDictionary)json["three_line"]).GetOptString("line3") };

            // One notification with an empty name covers all six properties, so listeners refresh
            // the whole now-playing view at once.
            NotifyPropertyChanged();
        }

        //internal function to update seek
        internal void SeekUpdate(int? new_position)
        {
            // Seek updates may arrive far more often than full now-playing messages. Only the
            // position changes here, but listeners still get an all-properties notification.
            SeekPosition = new_position;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// PropertyChanged event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChanged_private += value;
            }
            remove
            {
                PropertyChanged_private -= value;
            }
        }
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged_private != null)
            {
                PropertyChanged_private(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void NotifyPropertyChanged()
        {
            NotifyPropertyChanged("");
        }
    }
}
