using System;

namespace MegaGuard.DotNet.XPSetup
{
    /// <summary>
    /// One row of the Boards table: a board of a processor.
    /// </summary>
    public class BoardSetting
    {
        public int Number { get; set; }
        public int LinkNumber { get; set; }
        public int XProcessorNumber { get; set; }
        public string BoardType { get; set; } = string.Empty;
        public int BoardNumber { get; set; }
        public string BoardName { get; set; } = string.Empty;
        public string MapName { get; set; } = string.Empty;
        public string HwID { get; set; } = string.Empty;

        /// <summary>
        /// Makes this a 36DI board of that processor with that board number.
        /// </summary>
        public void Set36DIDefault(int xpNumber, int boardNumber)
        {
            Number = xpNumber * 10 + boardNumber;
            XProcessorNumber = xpNumber;
            BoardNumber = boardNumber;
            BoardType = "36DI";
        }
    }
}
