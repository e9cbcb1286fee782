/*
 * Builds virtual processor, board and channel rows in a Jet configuration database from a list of
 * alarms in an XML file. It also writes a JSON config that maps each alarm name to its channel.
 * Main gathers console input, then walks the alarm elements, calling InsertProcessor, InsertBoard
 * and InsertChannel as it goes; each insert opens its own connection to mdbFile. Three counters
 * track the current processor, board and channel and roll over together, so a new board row is
 * inserted every 100 channels and a new processor row every 9 boards.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Xml;
using MegaGuard.DotNet.XPSetup;
using System.IO;
using DataAdapter.MQTTAlarm;

namespace DataAdapter.MQTTAlarmCreateConfig
{
    /// <summary>
    /// Holds no state but the database path; all work runs once from Main.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Jet database file used by RemoveProcessor, InsertChannel, InsertBoard and InsertProcessor.
        /// </summary>
        private static string mdbFile = @"D:\Software\System\setup\Config.mdb";
        /// <summary>
        /// A parse error, an out-of-range priority, unreadable XML or a database failure all land
        /// in the single catch, which prints the message and waits for a key. Rows inserted before
        /// the failure stay in the database, because no transaction spans the inserts. The JSON
        /// file is written only if every step before it succeeds.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("This program to create virtual processor automaticlly to use for MQTTAlarmAdapter !!!");
            Console.WriteLine("Please provide information: ");

            // read input
            Console.Write("Start XPNumber: ");
            string s_xp_start = Console.ReadLine();
            // Current processor, board and channel positions; board and channel start at 0 and
            // advance as channels are placed.
            int i_xp_start = 0;
            int i_board_start = 0;
            int i_channel_start = 0;

            // prepare config file
            MQTTAlarmConfig config = new MQTTAlarmConfig();
            List<AlarmMapping> alarmMappings = new List<AlarmMapping>();

            // load alarms.xml
            XmlDocument doc = new XmlDocument();

            try
            {
                // Parsed inside the try so a non-numeric start number is reported through the
                // catch instead of ending the program unhandled.
                i_xp_start = int.Parse(s_xp_start);
                Console.Write("Path of alarms.xml: ");
                string s_path_alarms = Console.ReadLine();

                Console.Write("Max alarms: ");
                // Alarms past this count are still listed in the JSON, but they get channel 0 and
                // no database row.
                int max_alarms = int.Parse(Console.ReadLine());

                Console.Write("UserName: ");
                string s_user = Console.ReadLine();

                Console.Write("Password: ");
                string s_password = Console.ReadLine();

                Console.Write("ServerIP: ");
                string s_ip = Console.ReadLine();

                Console.Write("Port: ");
                int i_port = int.Parse(Console.ReadLine());

                Console.Write("Path of Cart: ");
                string s_cart = Console.ReadLine();

                Console.Write("Tx Priority (1, 2, 3, 4): ");
                int i_txPriority = int.Parse(Console.ReadLine());
                // Accepted range is 1 to 4; the value is stored below as 0 to 3.
                if (i_txPriority < 1 || i_txPriority > 4)
                {
                    throw new IndexOutOfRangeException("!!! Tx Priority should be in the range 1-4.");
                }

                // config
                config.UserName = s_user;
                config.Password = s_password;
                config.ServerIp = s_ip;
                config.ServerPort = i_port;
                config.CartPath = s_cart;

                // Throws into the catch if the file cannot be read or is not well-formed XML.
                doc.Load(s_path_alarms);

                // get alarms node
                XmlNode alarmsNode = doc.SelectSingleNode("alarms");

                // create processor
                XProcessorSetting xProcessor = new XProcessorSetting();
                xProcessor.SetVirtualXPDefaultSetting(i_xp_start, 8);
                // InsertProcessor deletes any existing rows for this processor number before
                // inserting the new one, so a rerun with the same start number replaces that
                // processor.
                InsertProcessor(xProcessor);

                // create board
                BoardSetting board = new BoardSetting();
                board.Set36DIDefault(i_xp_start, i_board_start);
                InsertBoard(board);

                // create diagnostic and common signal channels
                ChannelSetting diagChannel = new ChannelSetting();
                // Occupies channel 0 of the first board; its Number is what the JSON config
                // records as the diagnostic channel.
                diagChannel.Description = $"MQTT broker ({s_ip}) is present";
                diagChannel.SetDIMimicSourceDefault(i_xp_start, i_board_start, i_channel_start);
                // Converts the 1-4 input to the 0-3 value written to the TxPriority column; the
                // same shift is applied to every channel below.
                diagChannel.TxPriority = i_txPriority - 1;
                InsertChannel(diagChannel);
                config.DiagnosticChannel = diagChannel.Number;
                i_channel_start++;

                // Takes channel 1, so alarm channels begin at channel 2 on the first board.
                ChannelSetting commonChannel = new ChannelSetting();
                commonChannel.Description = "MAN Engine MQTT Common Alarm";
                commonChannel.SetDIMimicSourceDefault(i_xp_start, i_board_start, i_channel_start);
                commonChannel.TxPriority = i_txPriority - 1;
                InsertChannel(commonChannel);
                config.CommonChannel = commonChannel.Number;
                i_channel_start++;

                // create channels
                int i_count = 0;
                // Each child element needs a name attribute and a description child element; if
                // either is missing, the lookup throws and the run stops through the catch.
                foreach (XmlNode item in alarmsNode.ChildNodes)
                {
                    // The post-increment compares before counting. With max_alarms 3, the elements
                    // seen at counts 0, 1 and 2 get channels, and the fourth element onward takes
                    // this branch.
                    if (i_count++ >= max_alarms)
                    {
                        alarmMappings.Add(new AlarmMapping()
                        {
                            AlarmName = item.Attributes.GetNamedItem("name").Value,
                            ChannelNumber = 0
                        });
                    }
                    else
                    {
                        // The mapping packs the three counters as decimal digits: processor 5,
                        // board 2, channel 17 gives 5*1000 + 2*100 + 17 = 5217. The parts cannot
                        // overlap, because the channel stays below 100 and the board below 9.
                        alarmMappings.Add(new AlarmMapping()
                        {
                            AlarmName = item.Attributes.GetNamedItem("name").Value,
                            ChannelNumber = (UInt32)(i_xp_start * 1000 + i_board_start * 100 + i_channel_start)
                        });
                        ChannelSetting channel = new ChannelSetting()
                        {
                            Description = item["description"].InnerText
                        };
                        channel.SetDIMimicSourceDefault(i_xp_start, i_board_start, i_channel_start);
                        channel.TxPriority = i_txPriority - 1;
                        InsertChannel(channel);

                        // check and create new VXP, new board
                        if (++i_channel_start == 100)
                        {
                            i_channel_start = 0;
                            if (++i_board_start == 9)
                            {
                                i_board_start = 0;
                                i_xp_start++;
                                xProcessor = new XProcessorSetting();
                                xProcessor.SetVirtualXPDefaultSetting(i_xp_start, 8);
                                InsertProcessor(xProcessor);
                            }
                            // Runs on every channel rollover, including the one that also created
                            // a processor, so each new processor gets a board 0 row. The board is
                            // added even if no alarm follows.
                            board = new BoardSetting();
                            board.Set36DIDefault(i_xp_start, i_board_start);
                            InsertBoard(board);
                        }
                    }
                }

                // Fills the rest of the current board with blank, skipped channels so the board
                // ends with 100 channel rows. If the counter stands at 40 after the loop, channels
                // 40 to 99 are added here. If the last alarm rolled over to a fresh board, all 100
                // slots here are placeholders.
                while (i_channel_start < 100)
                {
                    ChannelSetting cSkip = new ChannelSetting
                    {
                        Description = string.Empty
                    };
                    cSkip.SetDIMimicSourceDefault(i_xp_start, i_board_start, i_channel_start);
                    cSkip.Skip = true;
                    InsertChannel(cSkip);
                    i_channel_start++;
                }

                config.AlarmMappings = alarmMappings;
                // Written to the working directory, and only after all database rows are in place.
                MQTTAlarmConfig.CreateJsonFile(config, "MQTTAlarmConfig.json");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Keeps the console window open so the message can be read.
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Deletes the processor's channel rows, then its board rows, then the processor row
        /// itself, all over one connection. A number with no rows simply affects nothing.
        /// </summary>
        static void RemoveProcessor(int xpNumber)
        {
            using (OleDbConnection con = new OleDbConnection(string.Format("Provider={0};Data Source={1}", "Microsoft.Jet.OLEDB.4.0", mdbFile)))
            {
                con.Open();
                // OleDb binds each ? placeholder by position, so the name passed to AddWithValue
                // is only a label; order is what matters.
                string sQuery = "DELETE FROM Channels WHERE [XProcessorNumber] = ?";
                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    command.Parameters.AddWithValue("@XProcessorNumber", xpNumber);
                    command.ExecuteNonQuery();
                }

                sQuery = "DELETE FROM Boards WHERE [XProcessorNumber] = ?";
                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    command.Parameters.AddWithValue("@XProcessorNumber", xpNumber);
                    command.ExecuteNonQuery();
                }

                sQuery = "DELETE FROM XProcessor WHERE [XProcessorNumber] = ?";
                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    command.Parameters.AddWithValue("@XProcessorNumber", xpNumber);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds one Channels row. The placeholders are filled in the order the parameters are
        /// added, so a new column needs its name, its ? and its AddWithValue call at the same
        /// position in all three places.
        /// </summary>
        static void InsertChannel(ChannelSetting channel)
        {
            using (OleDbConnection con = new OleDbConnection(string.Format("Provider={0};Data Source={1}", "Microsoft.Jet.OLEDB.4.0", mdbFile)))
            {
                string sQuery = "INSERT INTO Channels ([Number],[LinkNumber],[XProcessorNumber],[BoardNumber],[ChannelNumber],[TagName],[Description],[Sensor],[TypeLimit],[AlarmDelayUnit],[Skip],[ScanRate],[EnginHig],[LimitHig],[NrOfDec],[NormClosed],[OutputType],[ActType],[Groups1],[Groups2],[Groups3],[Groups4],[Groups5],[Groups6],[Groups7],[Groups8],[Report],[Deviation],[AfterInhibitorUnit],[PotMeter],[FactorA],[PrintLogDeviation],[MinEventTimeout],[TxPriority],[LockingLevel]) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    con.Open();

                    command.Parameters.AddWithValue("@Number", channel.Number);
                    command.Parameters.AddWithValue("@LinkNumber", channel.LinkNumber);
                    command.Parameters.AddWithValue("@XProcessorNumber", channel.XProcessorNumber);
                    command.Parameters.AddWithValue("@BoardNumber", channel.BoardNumber);
                    command.Parameters.AddWithValue("@ChannelNumber", channel.ChannelNumber);
                    command.Parameters.AddWithValue("@TagName", channel.TagName);
                    // Null and empty both store an empty string. Longer text is cut to 40
                    // characters, so a 55-character description keeps characters 0 to 39.
                    if (channel.Description != null && channel.Description != string.Empty)
                    {
                        int length = channel.Description.Length > 40 ? 40 : channel.Description.Length;
                        command.Parameters.AddWithValue("@Description", channel.Description.Substring(0, length));
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@Description", string.Empty);
                    }

                    command.Parameters.AddWithValue("@Sensor", channel.Sensor);
                    command.Parameters.AddWithValue("@TypeLimit", channel.TypeLimit);
                    command.Parameters.AddWithValue("@AlarmDelayUnit", channel.AlarmDelayUnit);
                    command.Parameters.AddWithValue("@Skip", channel.Skip);
                    command.Parameters.AddWithValue("@ScanRate", channel.ScanRate);
                    command.Parameters.AddWithValue("@EnginHig", channel.EnginHig);
                    command.Parameters.AddWithValue("@LimitHig", channel.LimitHig);
                    command.Parameters.AddWithValue("@NrOfDec", channel.NrOfDec);
                    command.Parameters.AddWithValue("@NormClosed", channel.NormClosed);
                    command.Parameters.AddWithValue("@OutputType", channel.OutputType);
                    command.Parameters.AddWithValue("@ActType", channel.ActType);
                    command.Parameters.AddWithValue("@Groups1", channel.Groups1);
                    command.Parameters.AddWithValue("@Groups2", channel.Groups2);
                    command.Parameters.AddWithValue("@Groups3", channel.Groups3);
                    command.Parameters.AddWithValue("@Groups4", channel.Groups4);
                    command.Parameters.AddWithValue("@Groups5", channel.Groups5);
                    command.Parameters.AddWithValue("@Groups6", channel.Groups6);
                    command.Parameters.AddWithValue("@Groups7", channel.Groups7);
                    command.Parameters.AddWithValue("@Groups8", channel.Groups8);
                    command.Parameters.AddWithValue("@Report", channel.Report);
                    command.Parameters.AddWithValue("@Deviation", channel.Deviation);
                    command.Parameters.AddWithValue("@AfterInhibitorUnit", channel.AfterInhibitorUnit);
                    command.Parameters.AddWithValue("@PotMeter", channel.PotMeter);
                    command.Parameters.AddWithValue("@FactorA", channel.FactorA);
                    command.Parameters.AddWithValue("@PrintLogDeviation", channel.PrintLogDeviation);
                    command.Parameters.AddWithValue("@MinEventTimeout", channel.MinEventTimeout);
                    command.Parameters.AddWithValue("@TxPriority", channel.TxPriority);
                    command.Parameters.AddWithValue("@LockingLevel", channel.LockingLevel);

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Writes one Boards row from the BoardSetting's fields, binding parameters by position as
        /// InsertChannel does.
        /// </summary>
        static void InsertBoard(BoardSetting board)
        {
            using (OleDbConnection con = new OleDbConnection(string.Format("Provider={0};Data Source={1}", "Microsoft.Jet.OLEDB.4.0", mdbFile)))
            {
                string sQuery = "INSERT INTO Boards ([Number],[LinkNumber],[XProcessorNumber],[BoardType],[BoardNumber],[BoardName],[MapName],[HwID]) VALUES (?,?,?,?,?,?,?,?)";

                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    con.Open();

                    command.Parameters.AddWithValue("@Number", board.Number);
                    command.Parameters.AddWithValue("@LinkNumber", board.LinkNumber);
                    command.Parameters.AddWithValue("@XProcessorNumber", board.XProcessorNumber);
                    command.Parameters.AddWithValue("@BoardType", board.BoardType);
                    command.Parameters.AddWithValue("@BoardNumber", board.BoardNumber);
                    command.Parameters.AddWithValue("@BoardName", board.BoardName);
                    command.Parameters.AddWithValue("@MapName", board.MapName);
                    command.Parameters.AddWithValue("@HwID", board.HwID);
                    command.ExecuteNonQuery();
                }
            }
        }

        static void InsertProcessor(XProcessorSetting processor)
        {
            // RemoveProcessor opens and disposes its own connection before this method opens the
            // one used for the insert.
            RemoveProcessor(processor.m_XProcessorNumber);
            using (OleDbConnection con = new OleDbConnection(string.Format("Provider={0};Data Source={1}", "Microsoft.Jet.OLEDB.4.0", mdbFile)))
            {
                string sQuery = "INSERT INTO XProcessor ([Number],[LinkNumber],[XProcessorNumber],[Type],[NumberOfBoards],[ComPort],[IPAddress],[Port],[1131_CycleTime],[XPName],[CreateAutoTag],[VirtualXP],[RetainIntervalTime],[MapName],[RunsAtPCName]) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

                using (OleDbCommand command = new OleDbCommand(sQuery, con))
                {
                    con.Open();

                    command.Parameters.AddWithValue("@Number", processor.m_Number);
                    command.Parameters.AddWithValue("@LinkNumber", processor.m_LinkNumber);
                    command.Parameters.AddWithValue("@XProcessorNumber", processor.m_XProcessorNumber);
                    command.Parameters.AddWithValue("@Type", processor.m_Type);
                    command.Parameters.AddWithValue("@NumberOfBoards", processor.m_NumberOfBoards);
                    command.Parameters.AddWithValue("@ComPort", processor.m_ComPort);
                    command.Parameters.AddWithValue("@IPAddress", processor.m_IPAddress);
                    command.Parameters.AddWithValue("@Port", processor.m_Port);
                    command.Parameters.AddWithValue("@1131_CycleTime", processor.m_1131_CycleTime);
                    command.Parameters.AddWithValue("@XPName", processor.m_XPName);
                    command.Parameters.AddWithValue("@CreateAutoTag", processor.m_CreateAutoTag);
                    command.Parameters.AddWithValue("@VirtualXP", processor.m_VirtualXP);
                    command.Parameters.AddWithValue("@RetainIntervalTime", processor.m_RetainIntervalTime);
                    command.Parameters.AddWithValue("@MapName", processor.m_MapName);
                    command.Parameters.AddWithValue("@RunsAtPCName", processor.m_RunsAtPCName);
                    command.ExecuteNonQuery();
                }
            }
            // Printed for each processor created, including those added when the board counter
            // rolls over.
            Console.WriteLine(string.Format("VXP{0} is created !!!", processor.m_XProcessorNumber));
        }
    }
}
