/*
 * Converts device register values between hex strings and readable text. StoredValue keeps a hex
 * word together with its address, its byte size and a scale code. A scale of zero or more divides
 * the number by a power of ten, -1 reads the word as ASCII, -2 shows bits and named flags through
 * a StatusWord, and -3 cuts the word into equal chunks that are each formatted by a sub-scale
 * code. Every StoredValue constructor feeds one of two initializers, and the second also records
 * the network query that supplies the value. SetDisplayValue rebuilds the text after each new hex
 * word, and DisplayToHexValue runs the conversion the other way.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Only the constructors write these six settings, all through one shared initializer; when no
    /// factor is passed it defaults to 0.
    /// </summary>
    public class IndexLister
    {

        private string ListName;
        private string MemoryLocation;
        private int WordSize;
        private int ListCount;
        private int Index;
        private int Factor;

        private void IndexListerInitializer(int indexer, string name, string location, int size, int count, int factor)
        {
            ListName = name;
            MemoryLocation = location;
            WordSize = size;
            ListCount = count;
            Index = indexer;
            Factor = factor;
        }

        public IndexLister()
        {
            // Every field starts as an empty string or zero.
            IndexListerInitializer(0, "", "", 0, 0, 0);
        }

        public IndexLister(int indexer, string name, string location, int size, int count)
        {
            IndexListerInitializer(indexer, name, location, size, count, 0);
        }

        public IndexLister(int indexer, string name, string location, int size, int count, int factor)
        {
            IndexListerInitializer(indexer, name, location, size, count, factor);
        }

    }

    /// <summary>
    /// One register value: the raw hex goes in Value, its text form in DisplayValue and, for flag
    /// words, a named-bit text in WordyDisplay.
    /// </summary>
    public class StoredValue
    {
        /// <summary>
        /// Only _wordydisplay starts as an empty string; the others stay null until the initializer
        /// and SetDisplayValue set them.
        /// </summary>
        private string _hexword, _location, _displayvalue,_wordydisplay="";
        
        /// <summary>
        /// The sub-scale and chunk size matter only for scale -3, where the word is read in chunks
        /// of _substringbytesize bytes.
        /// </summary>
        private int _scalefactor, _bytesize, _subscalefactor=-1, _substringbytesize=1;
        /// <summary>
        /// Replaced by a StatusWord of ByteSize*8 bits when the scale is -2; for other scales it
        /// only receives a copy of each hex word in SetDisplayValue.
        /// </summary>
        private StatusWord _mystatusword = new StatusWord();
        /// <summary>
        /// Only the network initializer sets this to true and fills the three query fields;
        /// otherwise they keep false, empty text and 0.
        /// </summary>
        public bool isnetworkable;
        public string NetworkQuery = "";
        public string networkqueryvaluename = "";
        public int networkresponseposition;
        public string Name { get; set; }
        public string Address { get; set; }
        public int DecAddress { get; set; }
        public string Value { get; set; }
        public int ByteSize { get; set; }
        public int Scale { get; set; }
        public string DisplayValue { get; set; }
        public string WordyDisplay { get; set; }
        public bool IsNetworkable{ get { return isnetworkable; } }
        /// <summary>
        /// Bad input is softened rather than rejected: a value that fails the hex check becomes an
        /// empty word, and a location that fails it becomes address "00".
        /// </summary>
        private void StoredValueInitializer(string location, int bytesize, int scalefactor,int subbytesize, int subscalefactor, string valuename, string valuetostore)
        {
            try
            {
                isnetworkable = false;
                _location = location;
                _bytesize = bytesize;
                _substringbytesize = subbytesize;
                _subscalefactor = subscalefactor;
                _scalefactor = scalefactor;
                if (valuename != null)
                {
                    Name = valuename;
                }
                _hexword = CommonFunctions.OnlyHexInString(valuetostore) ? valuetostore : "";
                Address = CommonFunctions.OnlyHexInString(_location) ? _location : "00";
                Value = _hexword;
                ByteSize = _bytesize;
                Scale = _scalefactor;
                // The hex address is parsed into DecAddress, so "0A" gives 10.
                DecAddress = Int32.Parse(Address, System.Globalization.NumberStyles.HexNumber);
                SetDisplayValue(_hexword);
                // The status word is resized only after SetDisplayValue has run, so the first
                // display pass uses the old word; with the empty value most constructors pass,
                // that pass yields no text anyway.
                if(scalefactor==-2)
                {
                    _mystatusword=new StatusWord(ByteSize * 8);
                }
            }
            catch (Exception err) { throw err; }
        }

        /// <summary>
        /// Like the plain initializer, but it first stores the query enum's name, the value's name
        /// within that query's response and its response position, and it marks the value
        /// networkable.
        /// </summary>
        private void StoredValueInitializer(string location, int bytesize, int scalefactor, int subbytesize, int subscalefactor, string valuename, string valuetostore, PIControl.CommandQueries networkqueryname, string netvaluename, int responseposition)
        {
            try
            {
                NetworkQuery = networkqueryname.ToString();
                networkqueryvaluename = netvaluename;
                networkresponseposition =responseposition;
                isnetworkable = true;
                _location = location;
                _bytesize = bytesize;
                _substringbytesize = subbytesize;
                _subscalefactor = subscalefactor;
                _scalefactor = scalefactor;
                if (valuename != null)
                {
                    Name = valuename;
                }
                _hexword = CommonFunctions.OnlyHexInString(valuetostore) ? valuetostore : "";
                Address = CommonFunctions.OnlyHexInString(_location) ? _location : "00";
                Value = _hexword;
                ByteSize = _bytesize;
                Scale = _scalefactor;

                DecAddress = Int32.Parse(Address, System.Globalization.NumberStyles.HexNumber);
                SetDisplayValue(_hexword);
                if (scalefactor == -2)
                {
                    _mystatusword = new StatusWord(ByteSize * 8);
                }
            }
            catch (Exception err) { throw err; }
        }

        public StoredValue()
        {
            // Address "0" (DecAddress 0), zero bytes, scale 1 and the name "No Name".
            StoredValueInitializer("0", 0, 1,0, 1,"No Name","unknown");
        }

        public StoredValue(string location, int bytesize, int scalefactor)
        {
            StoredValueInitializer(location, bytesize, scalefactor, bytesize, scalefactor, "No Name","");
        }

        public StoredValue(int location, int bytesize, int scalefactor)
        {
            // The integer address is written with at least two upper-case hex digits, so 10
            // becomes "0A" and 300 becomes "12C". The chunk size and sub-scale copy the main ones.
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, "No Name", "");
        }

        public StoredValue(int location, int bytesize, int scalefactor, string valuename, PIControl.CommandQueries networkqueryname, string netvaluename, int netqueryposition)
        {
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, valuename, "", networkqueryname, netvaluename, netqueryposition);
        }
        public StoredValue(int location, int bytesize, int scalefactor, string valuename, PIControl.CommandQueries networkqueryname, int netqueryposition)
        {
            // The display name also serves as the value's name inside the network response.
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, valuename, "", networkqueryname, valuename, netqueryposition);
        }
        
        public StoredValue(int location, int bytesize, int scalefactor, string valuename, StatusWord assignedstatusword, PIControl.CommandQueries networkqueryname, int netqueryposition)
        {
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, valuename, "", networkqueryname, valuename, netqueryposition);
            // Copies the given word's bit list into this value's own StatusWord, which for scale
            // -2 was just sized to ByteSize*8 bits.
            _mystatusword.AssignList(assignedstatusword.statuslist());
        }

        public StoredValue(int location, int bytesize, int scalefactor, string valuename)
        {
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, valuename,"");
        }

        public StoredValue(int location, int bytesize, int scalefactor, string valuename, StatusWord assignedstatusword)
        {
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, bytesize, scalefactor, valuename,"");
            _mystatusword.AssignList(assignedstatusword.statuslist());
        }

        public StoredValue(int location, int bytesize, int scalefactor,int subbytesize,int subscalefactor, string valuename)
        {
            // This is the only constructor that lets the chunk size and sub-scale differ from the
            // main ones, which scale -3 needs.
            StoredValueInitializer(location.ToString("X2"), bytesize, scalefactor, subbytesize, subscalefactor, valuename, "");
        }

        public StoredValue(string location, int bytesize)
        {
            // Scale 0 shows the plain integer, and the name is left empty.
            StoredValueInitializer(location, bytesize, 0,bytesize,0,"","");
        }

        public StoredValue(string location, int bytesize, string valuetostore)
        {
            StoredValueInitializer(location, bytesize, 0,bytesize,0,"", valuetostore);
        }

        /// <summary>
        /// Gives the flag word its bit names; NamedBitCheckList uses them for WordyDisplay on the
        /// next SetDisplayValue.
        /// </summary>
        public void SetStatusList(List<StatusBitLister> statuslister)
        {
            _mystatusword.AssignList(statuslister);
        }

       
        /// <summary>
        /// Stores the new word, copies it into the status word and rebuilds both texts from
        /// scratch. Empty or non-hex input leaves both texts empty but still replaces Value.
        /// </summary>
        public void SetDisplayValue(string hexword)
        {
            string cursubstring="";
            int substringcount= 0;
            _hexword = hexword;
            _mystatusword.HexStatusWord = hexword;
            _displayvalue = "";
            _wordydisplay = "";
            if (hexword!="" && CommonFunctions.OnlyHexInString(hexword))
            {
                if (_scalefactor >= 0)
                {
                    // The raw number is divided by 10 to the power of the scale. For example,
                    // 0x04D2 is 1234, and at scale 2 it shows 12.34.
                    _displayvalue = (Convert.ToInt64(CommonFunctions.HexToNum(hexword, _bytesize)) / Math.Pow(10, _scalefactor)).ToString();
                }
                else if (_scalefactor == -1)
                {
                    _displayvalue = CommonFunctions.HexToAscii(hexword, 1);
                }
                else if (_scalefactor == -2)
                {
                    // Padding to two hex digits per byte keeps the leading zero bits, so "1F" in a
                    // 2-byte word becomes "001F" before it is split into bits.
                    _displayvalue = StatusWord.BreakToBits(hexword.PadLeft(_bytesize * 2, '0'));
                    _wordydisplay = _mystatusword.NamedBitCheckList();
                }
                else if (_scalefactor == -3)
                {
                    try
                    {
                        // The chunk count uses integer division, so a 5-byte word read in 2-byte
                        // chunks shows two chunks and skips the last byte. A chunk size of 0, or a
                        // word shorter than its chunks, throws, and the whole text then becomes
                        // "Error".
                        for (substringcount = 0; substringcount < (_bytesize / _substringbytesize); substringcount++)
                        {
                            // For example, 4 bytes in 2-byte chunks at sub-scale 1 turn "00640032"
                            // into "0064" (100) and "0032" (50), shown as "10, 5, " with a
                            // trailing separator.
                            cursubstring = hexword.Substring(substringcount * 2 * _substringbytesize, 2 * _substringbytesize);
                            if (cursubstring != "")
                            {
                                // A sub-scale code below -2 adds nothing for that chunk.
                                if (_subscalefactor >= 0)
                                {
                                    _displayvalue += (Convert.ToInt64(CommonFunctions.HexToNum(cursubstring, _substringbytesize)) / Math.Pow(10, _subscalefactor)).ToString() + ", ";
                                }
                                else if (_subscalefactor == -1)
                                {
                                    _displayvalue += CommonFunctions.HexToAscii(cursubstring, 1) + ", ";
                                }
                                else if (_subscalefactor == -2)
                                {
                                    _displayvalue += StatusWord.BreakToBits(cursubstring.PadLeft(_substringbytesize*2,'0')) + ", ";
                                }
                            }
                        }
                    }
                    catch (Exception) { _displayvalue = "Error"; }
                }
            }
            Value = hexword;
            // WordyDisplay falls back to the plain text unless the -2 branch produced named flags.
            WordyDisplay = _displayvalue;
            DisplayValue = _displayvalue;
            if (_wordydisplay != "") { WordyDisplay = _wordydisplay; }

        }
        /// <summary>
        /// The getter returns the display text unchanged; only the setter converts, turning typed
        /// text back into a hex word.
        /// </summary>
        public string DisplayToHexValue
        {
            get
            {
                return DisplayValue;
            }
            set
            {
                try
                {
                    string valuetowrite = "";
                    if (_scalefactor >= 0)
                    {
                        // The display number, decimals included, is multiplied by 10 to the power
                        // of the scale and rounded, so "12" at scale 2 becomes 1200 and "12.5" at
                        // scale 1 becomes 125. That result is written as hex of the register's
                        // byte size.
                        valuetowrite = CommonFunctions.NumToHex((long)Math.Round(Convert.ToDouble(value) * Math.Pow(10, _scalefactor)), _bytesize);
                    }
                    else if (_scalefactor == -1)
                    {
                        valuetowrite = CommonFunctions.AsciiToHex(value);
                    }
                    else if (_scalefactor == -2)
                    {
                        // Flag text that fails OnlyBinaryInString produces nothing to write.
                        if (CommonFunctions.OnlyBinaryInString(value))
                        {
                            valuetowrite = CommonFunctions.BinToHex(value);
                        }
                    }
                    // Scale -3, rejected flag text and any empty result leave Value unchanged.
                    // DisplayValue is not rebuilt here; SetDisplayValue has to be called to
                    // refresh it.
                    if (valuetowrite != "")
                    {
                        Value = valuetowrite;
                        _hexword = valuetowrite;
                    }
                }
                catch (Exception err) { throw err; }
            }
        }
    }
}
