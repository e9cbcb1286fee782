/*
 * Holds the fields of one channel row, and fills in a channel's number and digital-input defaults
 * from its processor, board and channel positions.
 */
using System;

namespace MegaGuard.DotNet.XPSetup
{
    /// <summary>
    /// One row of the Channels table: a channel of a board.
    /// </summary>
    public class ChannelSetting
    {
        public int Number { get; set; }
        public int LinkNumber { get; set; }
        public int XProcessorNumber { get; set; }
        public int BoardNumber { get; set; }
        public int ChannelNumber { get; set; }
        public string TagName { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other strings, this one has no initializer, so a new instance holds null
        /// until it is set.
        /// </summary>
        public string Description { get; set; }
        public string Sensor { get; set; } = string.Empty;
        public string TypeLimit { get; set; } = string.Empty;
        public int AlarmDelayUnit { get; set; }
        public bool Skip { get; set; }
        public int ScanRate { get; set; }
        public double EnginHig { get; set; }
        public double LimitHig { get; set; }
        public int NrOfDec { get; set; }
        public bool NormClosed { get; set; }
        public int OutputType { get; set; }
        public int ActType { get; set; }
        public bool Groups1 { get; set; }
        public bool Groups2 { get; set; }
        public bool Groups3 { get; set; }
        public bool Groups4 { get; set; }
        public bool Groups5 { get; set; }
        public bool Groups6 { get; set; }
        public bool Groups7 { get; set; }
        public bool Groups8 { get; set; }
        public bool Report { get; set; }
        public double Deviation { get; set; }
        public int AfterInhibitorUnit { get; set; }
        public bool PotMeter { get; set; }
        public double FactorA { get; set; }
        public bool PrintLogDeviation { get; set; }
        public int MinEventTimeout { get; set; }
        public int TxPriority { get; set; }
        public int LockingLevel { get; set; }

        /// <summary>
        /// Makes this a digital input with the mimic as its source, at that channel of that board
        /// and processor; the description is left as it is.
        /// </summary>
        public void SetDIMimicSourceDefault(int xpNumber, int boardNumber, int channelNumber)
        {
            // Packs the positions in decimal: processor 5, board 1, channel 0 gives 5000 + 100 + 0
            // = 5100. Numbers stay distinct only while the channel is 0 to 99 and the board is 0
            // to 9.
            Number = xpNumber * 1000 + boardNumber * 100 + channelNumber;
            XProcessorNumber = xpNumber;
            BoardNumber = boardNumber;
            ChannelNumber = channelNumber;
            TypeLimit = "DI";
            Sensor = "Mimic";
            // Clearing Skip marks the channel as in use. Fields not assigned here, such as
            // TxPriority, keep whatever they held before.
            Skip = false;
        }
    }
}
