using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// The name of one bit of a status word.
    /// </summary>
    public class StatusBitLister
    {
        public string name;

        public StatusBitLister(string bitname)
        {
            name = bitname;
        }
    }

    /// <summary>
    /// A status word of a fixed number of bits, held as hex text, with optional bit names listed
    /// most significant bit first: entry i names bit Count() - i - 1.
    /// </summary>
    public class StatusWord
    {
        private int _bitcount;
        private List<StatusBitLister> _statuslist = new List<StatusBitLister>();
        public string HexStatusWord { get; set; }

        public StatusWord() : this(16)
        {
        }

        public StatusWord(int bitcount)
        {
            _bitcount = bitcount;
            HexStatusWord = "";
        }

        public StatusWord(string hexword)
        {
            _bitcount = hexword.Length * 4;
            HexStatusWord = hexword;
        }

        public int Count()
        {
            return _bitcount;
        }

        public void AssignList(List<StatusBitLister> statuslist)
        {
            _statuslist = statuslist;
        }

        public List<StatusBitLister> statuslist()
        {
            return _statuslist;
        }

        /// <summary>
        /// The word as 0 and 1, most significant bit first, cut or padded to the bit count. Text
        /// that is not hex reads as all bits clear.
        /// </summary>
        public string binarystatus()
        {
            string bits = new string('0', _bitcount) + (CommonFunctions.OnlyHexInString(HexStatusWord) ? BreakToBits(HexStatusWord) : "");
            return bits.Substring(bits.Length - _bitcount);
        }

        public static string BreakToBits(string hexword)
        {
            return string.Concat(hexword.Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
        }

        /// <summary>
        /// Bit n of the word, 0 being the least significant.
        /// </summary>
        public static bool GetBit(StatusWord word, int bit)
        {
            return word.binarystatus()[word.Count() - bit - 1] == '1';
        }

        public string NamedBitCheckList()
        {
            string checklist = "";
            for (int i = 0; i < _statuslist.Count && i < _bitcount; i++)
            {
                checklist += _statuslist[i].name + ": " + (GetBit(this, _bitcount - i - 1) ? "On" : "Off") + "\n";
            }
            return checklist;
        }
    }
}
