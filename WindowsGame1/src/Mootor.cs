/*
 * Small shared helpers: random numbers from one shared generator, array lookup, key-name-to-text
 * mapping and two-digit time formatting.
 */
using System;
using Microsoft.Xna.Framework;
using WindowsGame1.Klassid;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    static class Mootor
    {
        public static bool shift = true;

        private static Random rnd = new Random();

        public static int RandomNumber(int min, int max) // Random arvu genereerimise fn
        {
            // The upper bound is exclusive, so RandomNumber(0, 7) gives 0 to 6.
            return rnd.Next(min, max);
        }

        public static bool In_array(string chr, string[] mass)
        {
            for (int i = 0; i < mass.GetLength(0); i++)
            {
                if (mass[i] == chr)
                {
                    return true;
                }
            }
            return false;
        }

        public static string FormatChar(string chr)
        {
            // A name starting with D loses that letter, so "D5" gives "5". OemPeriod gives ":"
            // while shift is true and "." otherwise, and any other name gives null.
            if (chr.StartsWith("D"))
                return chr.Substring(1);
            else if (chr.Equals("OemPeriod") && shift == true)
            {
                return ":";
            }
            else if (chr.Equals("OemPeriod"))
                return ".";

            return null;

        }

        public static string Zero(int time)
        {
            // Pads single digits: 7 becomes "07", while 12 stays "12".
            if (time < 10)
            {
                return "0" + time;
            }
            
            return ""+time;
        }
    }
}
