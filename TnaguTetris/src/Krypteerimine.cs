using System;
using System.Text;

namespace TnaguTetris
{
    /// <summary>
    /// The high-score file's own format: names and scores are kept as Base64 of their UTF-8 text,
    /// so hiscore.xml shows no plain name or score and decoding gives back exactly what was saved.
    /// A value that is not in this form throws FormatException when decoded.
    /// </summary>
    static class Krypteerimine
    {
        public static string KrypteeriTulemus(int score)
        {
            return KrypteeriNimi(score.ToString());
        }

        public static string KrypteeriNimi(string name)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
        }

        public static string DeKrypteeriNimi(string name)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(name));
        }

        public static int DeKrypteeriTulemus(string score)
        {
            return int.Parse(DeKrypteeriNimi(score));
        }
    }
}
