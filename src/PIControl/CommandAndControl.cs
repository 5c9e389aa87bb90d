/*
 * Keeps the device's register map and carries every read or write of it as one text line over a
 * single shared TCP connection. A public lookup finds the StoredValue entry by Name or by query
 * value name through Find. Read or Write then builds the command, Send trades one line with the
 * device under a lock, and the answer is checked and decoded into that same entry in StoredValues.
 * The connection is static state that Send opens on first use and drops after any I/O failure, so
 * the next call reconnects.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Common;

namespace PIControl
{
    /// <summary>
    /// The device's register map and the link to the device. One text line a command:
    /// "R address bytecount" answers the hex, "W address hex" answers OK, anything else ERR.
    /// Every failure is thrown as NotImplementedException, the type the views catch and convey.
    /// </summary>
    public static class CommandAndControl
    {
        /// <summary>
        /// These are public and writable, and Send compares them with the endpoint it opened, so
        /// assigning either one takes effect on the next command.
        /// </summary>
        public static string DeviceHost = ConfigurationManager.AppSettings["DeviceHost"];
        public static int DevicePort = Convert.ToInt32(ConfigurationManager.AppSettings["DevicePort"]);

        /// <summary>
        /// Bit 0 is Enable VFB and bits 1 and 2 are the LDD selector. This one instance is shared
        /// by both VFB settings entries and by DiodeVFBInterface.
        /// </summary>
        public static StatusWord VFBSettingsBits = NamedBits("Enable VFB", "LDD Selector LSB", "LDD Selector MSB");
        /// <summary>
        /// The eleven names cover bits 0 to 10, and bits 11 to 15 come out as Reserved.
        /// </summary>
        public static StatusWord QuickStartErrorIndicatorBits = NamedBits("Power Low Limit", "Power High Limit",
            "Current Low Limit", "Current High Limit", "Duty Low Limit", "Duty High Limit", "PK Low Limit",
            "PK High Limit", "VFB1 Fault", "VFB2 Fault", "Step Timeout");

        /// <summary>
        /// Name lookups take the first match, so a repeated Name would hide later entries. Going by
        /// StoredValueTests, the third argument picks the display: a positive n means n decimal
        /// places, 0 a whole number, -1 ASCII text, -2 a bit string and -3 fixed fields.
        /// </summary>
        public static List<StoredValue> StoredValues = new List<StoredValue>
        {
            new StoredValue(0x10, 2, -2, "PowerFeedbackEnable"),
            new StoredValue(0x12, 2, -2, "PowerFeedbackControl"),
            new StoredValue(0x14, 2, 0, "FeedBackControlOptions"),
            new StoredValue(0x16, 2, 1, "FeedBackControlPowerLowLimit"),
            new StoredValue(0x18, 2, 1, "FeedBackControlPowerHighLimit"),
            new StoredValue(0x1A, 2, 1, "FeedBackControlCurrentLowLimit"),
            new StoredValue(0x1C, 2, 1, "FeedBackControlCurrentHighLimit"),
            new StoredValue(0x1E, 2, 1, "FeedBackControlDutyLowLimit"),
            new StoredValue(0x20, 2, 1, "FeedBackControlDutyHighLimit"),
            new StoredValue(0x22, 2, 1, "FeedBackControlPKLowLimit"),
            new StoredValue(0x24, 2, 1, "FeedBackControlPKHighLimit"),
            new StoredValue(0x30, 2, -2, "VFBSettings1", VFBSettingsBits),
            new StoredValue(0x32, 2, -2, "VFBSettings2", VFBSettingsBits),
            new StoredValue(0x40, 2, -2, "QuickStartSettings"),
            new StoredValue(0x42, 2, -2, "AutoShutDownSettings"),
            new StoredValue(0x44, 2, -2, "QuickStart"),
            new StoredValue(0x46, 2, -2, "AutoShutDown"),
            new StoredValue(0x48, 2, 0, "QuickStartStep", CommandQueries.QuickStart, "QuickStart", 0),
            new StoredValue(0x4A, 2, 0, "AutoShutDownStep", CommandQueries.AutoShutDown, "AutoShutDown", 0),
            new StoredValue(0x4C, 2, 0, "QuickStartStatus", CommandQueries.QuickStart, 1),
            new StoredValue(0x4E, 2, -2, "QuickStartErrorStatus", QuickStartErrorIndicatorBits, CommandQueries.QuickStart, 2),
        };

        /// <summary>
        /// Guards the connection fields below so that one command and its answer pass at a time.
        /// </summary>
        private static readonly object _link = new object();
        private static string _linkedto;
        private static TcpClient _client;
        private static StreamReader _reader;
        private static StreamWriter _writer;

        /// <summary>
        /// Sixteen bit names given from bit 0 up; the bits left over are "Reserved".
        /// </summary>
        private static StatusWord NamedBits(params string[] names)
        {
            StatusWord word = new StatusWord(16);
            // The names are padded to sixteen and reversed because StatusWord lists names most
            // significant bit first; for the VFB bits that gives 13 Reserved, then LDD Selector
            // MSB, LDD Selector LSB, Enable VFB. More than sixteen names makes Enumerable.Repeat
            // throw during class initialization.
            word.AssignList(names.Concat(Enumerable.Repeat("Reserved", 16 - names.Length)).Reverse().Select(n => new StatusBitLister(n)).ToList());
            return word;
        }

        public static string GetStoredValue(string name)
        {
            return Read(Find(v => v.Name == name, name)).DisplayValue;
        }

        public static string GetRawValueFromQuery(string name)
        {
            return Read(Find(v => v.Name == name, name)).Value;
        }

        public static void WriteStoredValue(string name, string displayvalue)
        {
            Write(Find(v => v.Name == name, name), displayvalue);
        }

        /// <summary>
        /// Queried values are found by their query value name, which can differ from their Name.
        /// </summary>
        public static string GetQueriedValue(string queryvaluename)
        {
            return Read(Find(v => v.IsNetworkable && v.networkqueryvaluename == queryvaluename, queryvaluename)).DisplayValue;
        }

        public static void WriteQueriedValue(string queryvaluename, string displayvalue)
        {
            Write(Find(v => v.IsNetworkable && v.networkqueryvaluename == queryvaluename, queryvaluename), displayvalue);
        }

        private static StoredValue Find(Func<StoredValue, bool> match, string name)
        {
            StoredValue found = StoredValues.FirstOrDefault(match);
            if (found == null)
            {
                // Throwing the type that MainWindow's poll catches lets a missing name reach the
                // status line the same way a device error does.
                throw new NotImplementedException("The device map holds no value " + name);
            }
            return found;
        }

        private static StoredValue Read(StoredValue value)
        {
            string answer = Send("R " + value.Address + " " + value.ByteSize);
            // The answer must hold two hex digits per byte, so a two-byte value has to come back
            // as four digits such as 007D; ERR or a short answer fails here.
            if (answer.Length != value.ByteSize * 2 || !CommonFunctions.OnlyHexInString(answer))
            {
                throw new NotImplementedException("The device refused to read " + value.Name + ": " + answer);
            }
            // Decoding goes into the shared entry itself, so its DisplayValue and Value hold the
            // last read until the next read or write.
            value.SetDisplayValue(answer);
            return value;
        }

        private static void Write(StoredValue value, string displayvalue)
        {
            // The display text is encoded first, so text that does not convert throws here and
            // nothing is sent.
            value.DisplayToHexValue = displayvalue;
            string answer = Send("W " + value.Address + " " + value.Value);
            if (answer != "OK")
            {
                throw new NotImplementedException("The device refused to write " + value.Name + ": " + answer);
            }
        }

        /// <summary>
        /// Keeps one connection open, and opens a new one after a failure or when the settings
        /// point elsewhere.
        /// </summary>
        private static string Send(string command)
        {
            lock (_link)
            {
                try
                {
                    // A changed host or port, such as the tests' switch to an unused port, closes
                    // the old connection before the new one opens.
                    if (_client == null || _linkedto != DeviceHost + ":" + DevicePort)
                    {
                        Close();
                        _linkedto = DeviceHost + ":" + DevicePort;
                        // The two-second timeouts make a silent device surface as an IOException
                        // from ReadLine instead of blocking the caller.
                        _client = new TcpClient(DeviceHost, DevicePort) { ReceiveTimeout = 2000, SendTimeout = 2000 };
                        _reader = new StreamReader(_client.GetStream());
                        // Newline-only line ends match what the device reads, and AutoFlush sends
                        // each command at once.
                        _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    }
                    _writer.WriteLine(command);
                    string answer = _reader.ReadLine();
                    if (answer == null)
                    {
                        throw new IOException("the connection was closed");
                    }
                    return answer.Trim();
                }
                catch (Exception err) when (err is IOException || err is SocketException || err is ObjectDisposedException)
                {
                    // Dropping the client here makes the next Send reconnect from scratch.
                    Close();
                    throw new NotImplementedException("The device at " + DeviceHost + ":" + DevicePort + " does not answer: " + err.Message);
                }
            }
        }

        private static void Close()
        {
            if (_client != null)
            {
                _client.Close();
            }
            _client = null;
        }
    }
}
