using System.IO;
using WindowsGame1;

namespace TnaguTetris
{
    /// <summary>
    /// The engine's values: the options read from options.xml, changed by Menu through the Get/Set
    /// pairs, and the shift state used when typing the ip:port.
    /// </summary>
    class Mootor
    {
        private int level, scoreLimit, cheatLine, music, sfx;
        public bool shift = false;

        public Mootor()
        {
            LoadOptions();
        }

        /// <summary>
        /// Reads the options again, as at start and at each new game; the file is made with its
        /// default values when it is missing.
        /// </summary>
        public void LoadOptions()
        {
            if (!File.Exists("options.xml"))
            {
                Kasutajaliides.MakeXMLOptions();
            }
            level = Kasutajaliides.GetOption("startLvl");
            cheatLine = Kasutajaliides.GetOption("cheatLine");
            scoreLimit = Kasutajaliides.GetOption("scoreLimit");
            music = Kasutajaliides.GetOption("music");
            sfx = Kasutajaliides.GetOption("sfx");
        }

        public int GetLevel() { return level; }
        public void SetLevel(int value) { level = value; }
        public int GetScoreLimit() { return scoreLimit; }
        public void SetScoreLimit(int value) { scoreLimit = value; }
        public int GetCheatLine() { return cheatLine; }
        public void SetCheatLine(int value) { cheatLine = value; }
        public int GetMusic() { return music; }
        public void SetMusic(int value) { music = value; }
        public int GetSfx() { return sfx; }
        public void SetSfx(int value) { sfx = value; }

        /// <summary>
        /// D0 to D9 give the digit, OemPeriod gives ":" with shift held and "." without; any other
        /// key gives null.
        /// </summary>
        public string FormatChar(string chr)
        {
            if (chr.StartsWith("D"))
            {
                return chr.Substring(1);
            }
            if (chr.Equals("OemPeriod"))
            {
                return shift ? ":" : ".";
            }
            return null;
        }
    }
}
