using System;

namespace MegaGuard.DotNet.XPSetup
{
    /// <summary>
    /// One row of the XProcessor table: a processor and the number of boards it holds.
    /// </summary>
    public class XProcessorSetting
    {
        public int m_Number;
        public int m_LinkNumber;
        public int m_XProcessorNumber;
        public int m_Type;
        public int m_NumberOfBoards;
        public int m_ComPort;
        public string m_IPAddress = string.Empty;
        public int m_Port;
        public int m_1131_CycleTime;
        public string m_XPName = string.Empty;
        public bool m_CreateAutoTag;
        public bool m_VirtualXP;
        public int m_RetainIntervalTime;
        public string m_MapName = string.Empty;
        public string m_RunsAtPCName = string.Empty;

        /// <summary>
        /// Makes this a virtual processor named "VXP" and its number, with that many boards.
        /// </summary>
        public void SetVirtualXPDefaultSetting(int xpNumber, int numberOfBoards)
        {
            m_Number = xpNumber;
            m_XProcessorNumber = xpNumber;
            m_NumberOfBoards = numberOfBoards;
            m_VirtualXP = true;
            m_XPName = "VXP" + xpNumber;
        }
    }
}
