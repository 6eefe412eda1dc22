/*
 * Exercises BBRFReader one area per test: the serial link and its settings, a reader session,
 * commands with their replies, debug tracing, DESFire and Calypso calls, DES, the IC and SAM link,
 * and calls made on closed links. xUnit creates a new class instance for each test, so every test
 * starts with its own reader and a zeroed buffer. The helpers wrap data in count-prefixed blocks
 * and turn commands into NUL-terminated ASCII. They also decode the buffer after a call, either as
 * a counted reply in hex or as zero-terminated text.
 */
using System;
using System.Text;
using Xunit;

namespace Cydevik.RFID.Tests
{
    /// <summary>
    /// Runs through BBRFReader against the stand-in for bbappapi.dll in stubs/, whose input data
    /// and replies are a count byte followed by that many bytes.
    /// </summary>
    public class BBRFReaderTests
    {
        /// <summary>
        /// The buffer holds 256 bytes, enough for a one-byte count plus the most data that count
        /// can describe, 255 bytes.
        /// </summary>
        private readonly BBRFReader reader = new BBRFReader();
        private readonly Byte[] buffer = new Byte[256];

        private static Byte[] Block(params Byte[] abyData)
        {
            // The count is a single byte, so callers pass at most 255 bytes. For example,
            // Block(0x01, 0x02) gives {2, 1, 2}, and Block() gives {0}.
            return [(Byte)abyData.Length, .. abyData];
        }

        private static Byte[] Command(String strCommand)
        {
            // The trailing zero ends the command text, so "RD" becomes 52 44 00.
            return Encoding.ASCII.GetBytes(strCommand + "\0");
        }

        private String Reply()
        {
            // buffer[0] is taken as the count, and that many bytes after it are hex-encoded, so
            // {2, 0x52, 0x44} reads as "5244".
            return Convert.ToHexString(buffer, 1, buffer[0]);
        }

        private String Text()
        {
            // Reads up to the first zero byte. If the buffer has no zero, IndexOf returns -1 and
            // GetString throws.
            return Encoding.ASCII.GetString(buffer, 0, Array.IndexOf(buffer, (Byte)0));
        }

        private void OpenLink()
        {
            // A return of 0 means the link opened. Protocol 1 set here is the value later tests
            // read back.
            Assert.Equal(0, reader.OpenComm("/dev/ttyS0", 0, new CommSettings { baudrate = 115200, protocol = 1 }));
        }

        [Fact]
        public void SerialLinkOpensWithItsSettingsAndDropsPendingReplies()
        {
            OpenLink();
            Assert.Equal(115200u, reader.GetCommBaudRate());
            Assert.Equal(1u, reader.GetCommProtocol());
            Assert.Equal(0, reader.GetResumeState());
            // This queues a reply that EmptyCommRcvBuffer then discards, so GetData reports 0
            // bytes.
            reader.SendCommand(Command("RD"), Block(1));
            reader.EmptyCommRcvBuffer();
            Assert.Equal(0u, reader.GetData(buffer));
            reader.CloseComm();
        }

        [Fact]
        public void LinkSettingsAreReadBack()
        {
            // No link is opened here, so the settings are stored and read back without one.
            reader.SetCommBaudRate(9600);
            reader.SetCommProtocol(2);
            reader.SetCommTimeout(500);
            Assert.Equal(9600u, reader.GetCommBaudRate());
            Assert.Equal(2u, reader.GetCommProtocol());
            Assert.Equal(500u, reader.GetCommTimeout());
        }

        [Fact]
        public void ReaderSessionReportsConfigAndType()
        {
            OpenLink();
            // Station ID 7 shows up in the config below, and type 3 ends the reader type text.
            Assert.Equal(0u, reader.OpenReader(7, 3));
            var settings = new ReaderSettings();
            reader.GetReaderConfig(ref settings);
            // Baud rate and protocol come from the link opened in OpenLink, while the station ID
            // comes from OpenReader.
            Assert.Equal((115200u, (SByte)1, (Byte)7), (settings.baudrate, settings.protocol, settings.stationID));
            reader.GetReaderType(buffer);
            Assert.Equal("RF reader type 3", Text());
            Assert.Equal(0u, reader.ResetReader());
            Assert.Equal(0u, reader.CloseReader());
        }

        [Fact]
        public void ReaderCommandsAnswerWithTheirTextAndData()
        {
            OpenLink();
            // Replies echo the command text followed by the data: "RD" plus 01 02 gives 52 44 01
            // 02, a count of 4.
            Assert.Equal(0u, reader.SendCommand(Command("RD"), Block(0x01, 0x02)));
            Assert.Equal(4u, reader.GetData(buffer));
            Assert.Equal("52440102", Reply());
            // SendCommandGetData sends and reads in one call and returns the reply's byte count.
            Assert.Equal(3u, reader.SendCommandGetData(Command("ID"), Block(0xFF), buffer));
            Assert.Equal("4944FF", Reply());
            // Passing null data is accepted, and the reply is just the command letter, 0x57.
            reader.SendCommand(Command("W"), null);
            Assert.Equal(1u, reader.GetDataTimeout(buffer, 100));
            Assert.Equal("57", Reply());
            Assert.Equal(2u, reader.SendCommandGetDataTimeout(Command("X"), Block(0x10), buffer, 100));
            Assert.Equal("5810", Reply());
        }

        [Fact]
        public void DebugOutputTracesCommandsWhileOn()
        {
            OpenLink();
            reader.SetDebugOutputState(1);
            Assert.Equal(1, reader.GetDebugOutputState());
            reader.SendCommand(Command("PING"), null);
            // The trace holds the sent command text followed by a newline.
            reader.GetDebugOutput(buffer);
            Assert.Equal("PING\n", Text());
            reader.SetDebugOutputState(0);
            Assert.Equal(0, reader.GetDebugOutputState());
        }

        [Fact]
        public void DESFireAnswersWithCommandAndData()
        {
            OpenLink();
            reader.SetDESFireSAMTimeout(20);
            Assert.Equal(20, reader.GetDESFireSAMTimeout());
            // The reply is the command byte followed by the data: 6A, then AA BB.
            Assert.Equal(3u, reader.DESFire(0x6A, Block(0xAA, 0xBB), buffer));
            Assert.Equal("6AAABB", Reply());
        }

        [Fact]
        public void CalypsoAnswersWithCommandAndData()
        {
            OpenLink();
            Assert.Equal(2u, reader.Calypso(0x94, Block(0x01), buffer));
            Assert.Equal("9401", Reply());
        }

        [Fact]
        public void DESEncryptsAndDecrypts()
        {
            var key = Convert.FromHexString("133457799BBCDFF1");
            var cipher = new Byte[8];
            var plain = new Byte[8];
            // Mode 0 with an 8-byte key is checked against a fixed cipher text and then decrypted
            // back.
            reader.DESEncrypt(0, key, Convert.FromHexString("0123456789ABCDEF"), 8, cipher);
            Assert.Equal("85E813540F0AB405", Convert.ToHexString(cipher));
            reader.DESDecrypt(0, key, cipher, 8, plain);
            Assert.Equal("0123456789ABCDEF", Convert.ToHexString(plain));

            var key2 = Convert.FromHexString("0123456789ABCDEFFEDCBA9876543210");
            var data = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");
            var cipher2 = new Byte[16];
            var plain2 = new Byte[16];
            // Mode 1 with a 16-byte key is checked only by round trip and by the cipher text
            // differing from the input.
            reader.DESEncrypt(1, key2, data, 16, cipher2);
            Assert.NotEqual(data, cipher2);
            reader.DESDecrypt(1, key2, cipher2, 16, plain2);
            Assert.Equal(data, plain2);
        }

        [Fact]
        public void ICLinkDrivesTheSlots()
        {
            // The IC link works apart from the serial link: no OpenComm is needed, and results are
            // booleans.
            Assert.True(reader.OpenICComm());
            Assert.True(reader.ICPowerOn(true, Block(0x11), buffer));
            // Slot replies begin with the slot flag, 01 for true, followed by the data.
            Assert.Equal("0111", Reply());
            Assert.True(reader.GetICStatus(true, buffer));
            // The second status byte goes from 01 here to 00 after ICPowerDown.
            Assert.Equal("0101", Reply());
            Assert.True(reader.ICChangePPS(true, Block(0x13), buffer));
            Assert.Equal("0113", Reply());
            Assert.True(reader.ICChangebaudrate(9600, buffer));
            Assert.Equal("80250000", Reply());
            Assert.True(reader.SAMSlotIOMode(false, 2, buffer));
            Assert.Equal("0002", Reply());
            Assert.True(reader.SAMDefType(3, 1, buffer));
            Assert.Equal("0301", Reply());
            Assert.True(reader.ICDefType(5, buffer));
            Assert.Equal("05", Reply());
            Assert.True(reader.ICPowerDown(true, buffer));
            Assert.Equal("01", Reply());
            Assert.True(reader.GetICStatus(true, buffer));
            Assert.Equal("0100", Reply());
            Assert.True(reader.CloseICComm());
        }

        [Fact]
        public void SAMExchangeAnswersThroughBothReads()
        {
            reader.OpenICComm();
            // Null data is accepted when powering on.
            reader.ICPowerOn(true, null, buffer);
            Assert.True(reader.SendSAMCommand(true, Block(0x80, 0x84)));
            // GetSAMData and GetSAMDataTimeout both return the data echoed by SendSAMCommand.
            Assert.True(reader.GetSAMData(buffer));
            Assert.Equal("8084", Reply());
            Assert.True(reader.SendSAMCommand(true, Block(0x00, 0xA4)));
            Assert.True(reader.GetSAMDataTimeout(buffer, 100));
            Assert.Equal("00A4", Reply());
            reader.CloseICComm();
        }

        [Fact]
        public void ICVersionGivesTextAndLength()
        {
            reader.OpenICComm();
            var version = new SByte[32];
            Byte length = 0;
            // The call fills the text and sets length by ref, and only that many bytes are turned
            // into characters.
            reader.GetICVersion(version, ref length);
            Assert.Equal("IC stand-in 1.0", new String(Array.ConvertAll(version, b => (Char)b), 0, length));
            reader.CloseICComm();
        }

        [Fact]
        public void ClosedLinksRefuse()
        {
            // An empty device name fails with -1. Closing the link afterwards leaves it shut, so
            // SendCommand returns nonzero and ICPowerOn returns false.
            Assert.Equal(-1, reader.OpenComm("", 0, new CommSettings()));
            reader.CloseComm();
            Assert.NotEqual(0u, reader.SendCommand(Command("RD"), null));
            reader.CloseICComm();
            Assert.False(reader.ICPowerOn(false, null, buffer));
        }
    }
}
