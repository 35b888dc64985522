/*
 * Identifies a kerning pair by left and right character codes, font and font size, with a comparer
 * that treats two keys as equal only when all four fields match, so the keys can be used in
 * hash-based lookups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct KerningPairKey
{
        public readonly uint LeftCharUnicode;
        public readonly uint RightCharUnicode;
        public readonly AgeFont Font;
        public readonly uint FontSize;

        //*** Constructor
        public KerningPairKey(uint leftCharUnicode, uint rightCharUnicode, AgeFont font, uint fontSize)
        {
                LeftCharUnicode = leftCharUnicode;
                RightCharUnicode = rightCharUnicode;
                Font = font;
                FontSize = fontSize;
        }
}

public class KerningPairKeyComparer : IEqualityComparer<KerningPairKey>
{
        //*** Methods
        public bool Equals(KerningPairKey x, KerningPairKey y)
        {
                return x.LeftCharUnicode == y.LeftCharUnicode && x.RightCharUnicode == y.RightCharUnicode && x.FontSize == y.FontSize && x.Font == y.Font;
        }

        public int GetHashCode(KerningPairKey obj)
        {
                // Because the two codes are XORed, swapped pairs such as (65, 86) and (86, 65) get
                // the same hash, but Equals still keeps them apart.
                return (int)(obj.LeftCharUnicode ^ obj.RightCharUnicode) ^ ((int)obj.FontSize << 24) ^ obj.Font.GetHashCode();
        }
}
