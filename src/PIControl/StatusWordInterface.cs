using System.ComponentModel;
using Common;

namespace PIControl
{
    /// <summary>
    /// One bit of a status word in the device map. Status reads the word through GetStoredValue,
    /// QueryStatus through GetRawValueFromQuery; both setters write the word back with only this
    /// bit changed.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StatusWordInterface
    {
        private string _name;
        private int _bit;
        private StatusWord _bitnames;

        public StatusWordInterface(string name, int bit) : this(name, bit, new StatusWord())
        {
        }

        public StatusWordInterface(string name, int bit, StatusWord bitnames)
        {
            _name = name;
            _bit = bit;
            _bitnames = bitnames;
        }

        public bool Status
        {
            get { return BitIn(CommandAndControl.GetStoredValue(_name)); }
            set { WriteBit(CommandAndControl.GetStoredValue(_name), value); }
        }

        public bool QueryStatus
        {
            get { return StatusWord.GetBit(new StatusWord(CommandAndControl.GetRawValueFromQuery(_name)), _bit); }
            set { WriteBit(StatusWord.BreakToBits(CommandAndControl.GetRawValueFromQuery(_name)), value); }
        }

        /// <summary>
        /// The interface of the bit of the same word that bitname names.
        /// </summary>
        public StatusWordInterface StatusBitItem(string bitname)
        {
            int i = _bitnames.statuslist().FindIndex(b => b.name == bitname);
            if (i < 0)
            {
                throw new System.NotImplementedException(_name + " has no bit named " + bitname);
            }
            return new StatusWordInterface(_name, _bitnames.Count() - i - 1, _bitnames);
        }

        private bool BitIn(string bits)
        {
            return bits[bits.Length - _bit - 1] == '1';
        }

        private void WriteBit(string bits, bool value)
        {
            char[] changed = bits.ToCharArray();
            changed[bits.Length - _bit - 1] = value ? '1' : '0';
            CommandAndControl.WriteStoredValue(_name, new string(changed));
        }
    }

    /// <summary>
    /// The decimal value whose query value name is name.
    /// </summary>
    public class ValueInterface
    {
        private string _name;

        public ValueInterface(string name)
        {
            _name = name;
        }

        public decimal MyDecimalQueriedValue
        {
            get { return System.Convert.ToDecimal(CommandAndControl.GetQueriedValue(_name)); }
            set { CommandAndControl.WriteQueriedValue(_name, value.ToString()); }
        }
    }

    /// <summary>
    /// VFB channel 1 or 2; its settings word knows the VFB bit names.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DiodeVFBInterface
    {
        private StatusWordInterface _vfbsettings;

        public DiodeVFBInterface(int channel)
        {
            _vfbsettings = new StatusWordInterface("VFBSettings" + channel, 0, CommandAndControl.VFBSettingsBits);
        }

        public StatusWordInterface VFBSettings
        {
            get { return _vfbsettings; }
        }
    }
}
