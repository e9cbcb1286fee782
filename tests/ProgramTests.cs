/*
 * Checks the tool end to end. Each test writes an alarms.xml into its own temporary folder, next
 * to a database built from Config.sql, and runs the built program with its answers on standard
 * input. It then checks the printed text, the row counts in the XProcessor, Boards and Channels
 * tables, and the written MQTTAlarmConfig.json. The answers go in this order: processor number,
 * alarm file, how many alarms get a channel, user name, password, broker IP, port, cart path and
 * Tx priority.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DataAdapter.MQTTAlarmCreateConfig.Tests
{
    /// <summary>
    /// Runs the built tool as a user does, in a new folder holding a setup database made from
    /// Config.sql, with the answers on its standard input.
    /// </summary>
    public class ProgramTests
    {
        private const string DatabaseName = @"D:\Software\System\setup\Config.mdb";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder and
        /// database.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public ProgramTests()
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(folder, DatabaseName)))
            using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config.sql")), con))
            {
                con.Open();
                // Runs the whole script as one batch to create the tables. The default connection
                // mode creates the file, which the tool's ReadWrite connection would not.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes an alarms.xml of that many alarms, the named description on each.
        /// </summary>
        private void WriteAlarms(int count, string description)
        {
            StringBuilder xml = new StringBuilder("<alarms>");
            for (int i = 0; i < count; i++)
            {
                // Names run A0, A1 and so on, so a test can tie a mapping back to its alarm, as
                // with A2 below.
                xml.Append($"<alarm name=\"A{i}\"><description>{description}</description></alarm>");
            }
            File.WriteAllText(Path.Combine(folder, "alarms.xml"), xml.Append("</alarms>").ToString());
        }

        /// <summary>
        /// Starts the tool with the answers, one a line, and returns what it printed.
        /// </summary>
        private string Run(params string[] answers)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DataAdapter.MQTTAlarmCreateConfig.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Every answer is written up front and then input is closed, so a read past the
                // last answer meets end of input instead of waiting.
                process.StandardInput.Write(string.Join("\n", answers) + "\n");
                process.StandardInput.Close();
                // Draining standard error in the background keeps a full error pipe from stalling
                // the tool while standard output is read to its end.
                process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a long. $value is always bound, but it only
        /// matters to queries that name it.
        /// </summary>
        private long Query(string sql, string value = "")
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(folder, DatabaseName)))
            using (SqliteCommand command = new SqliteCommand(sql, con))
            {
                command.Parameters.AddWithValue("$value", value);
                con.Open();
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        [Fact]
        public void CreatesTheSetupAndTheMapping()
        {
            WriteAlarms(3, "Alarm");

            string output = Run("5", "alarms.xml", "2", "user", "secret", "127.0.0.1", "1883", "/cart", "2");

            Assert.Contains("VXP5 is created !!!", output);
            Assert.Equal(1, Query("SELECT COUNT(*) FROM XProcessor WHERE XProcessorNumber = 5 AND VirtualXP = 1"));
            // Board numbers pack as processor times ten plus board, so board 0 of VXP5 is 50.
            Assert.Equal(1, Query("SELECT COUNT(*) FROM Boards WHERE Number = 50"));
            Assert.Equal(100, Query("SELECT COUNT(*) FROM Channels WHERE XProcessorNumber = 5"));
            // Of the 100 channels 5000 to 5099, four stay in use: diagnostic 5000, common 5001,
            // and the two mapped alarms at 5002 and 5003.
            Assert.Equal(96, Query("SELECT COUNT(*) FROM Channels WHERE Skip = 1"));
            Assert.Equal(4, Query("SELECT COUNT(*) FROM Channels WHERE Skip = 0 AND Number BETWEEN 5000 AND 5003"));
            JsonElement config = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "MQTTAlarmConfig.json"))).RootElement;
            Assert.Equal("127.0.0.1", config.GetProperty("ServerIp").GetString());
            Assert.Equal("/cart", config.GetProperty("CartPath").GetString());
            Assert.Equal(5000, config.GetProperty("DiagnosticChannel").GetInt32());
            Assert.Equal(5001, config.GetProperty("CommonChannel").GetInt32());
            JsonElement mappings = config.GetProperty("AlarmMappings");
            // Only the first two alarms get channels, since the count answered was 2; the third
            // maps to 0.
            Assert.Equal(new[] { 5002u, 5003u, 0u }, new[] { mappings[0], mappings[1], mappings[2] }.Select(m => m.GetProperty("ChannelNumber").GetUInt32()));
            Assert.Equal("A2", mappings[2].GetProperty("AlarmName").GetString());
        }

        [Fact]
        public void RerunReplacesTheRowsOfThatXP()
        {
            WriteAlarms(3, "Alarm");
            Run("5", "alarms.xml", "2", "user", "secret", "127.0.0.1", "1883", "/cart", "2");

            string output = Run("5", "alarms.xml", "3", "user", "secret", "127.0.0.1", "1883", "/cart", "2");

            Assert.Contains("VXP5 is created !!!", output);
            Assert.Equal(1, Query("SELECT COUNT(*) FROM XProcessor"));
            Assert.Equal(1, Query("SELECT COUNT(*) FROM Boards"));
            Assert.Equal(100, Query("SELECT COUNT(*) FROM Channels"));
            // Counts equal to those of a single run show that the rerun replaced VXP5's rows. A
            // count of 3 leaves 5 channels in use, so 95 are skipped.
            Assert.Equal(95, Query("SELECT COUNT(*) FROM Channels WHERE Skip = 1"));
        }

        [Theory]
        [InlineData("was not in a correct format", new[] { "x" })]
        [InlineData("!!! Tx Priority should be in the range 1-4.", new[] { "5", "alarms.xml", "2", "user", "secret", "127.0.0.1", "1883", "/cart", "5" })]
        [InlineData("Could not find file", new[] { "5", "missing.xml", "2", "user", "secret", "127.0.0.1", "1883", "/cart", "2" })]
        public void BadInputPrintsItsMessageAndWritesNoRow(string message, string[] answers)
        {
            WriteAlarms(3, "Alarm");

            string output = Run(answers);

            Assert.Contains(message, output);
            // The three counts are summed so that one check covers every table.
            Assert.Equal(0, Query("SELECT (SELECT COUNT(*) FROM XProcessor) + (SELECT COUNT(*) FROM Boards) + (SELECT COUNT(*) FROM Channels)"));
            Assert.False(File.Exists(Path.Combine(folder, "MQTTAlarmConfig.json")));
        }

        [Fact]
        public void ChannelRowCutsTheDescriptionAndStoresTheZeroBasedPriority()
        {
            // A 42-character description must come back as its first 40 characters, and a priority
            // answered as 3 is stored as 2.
            WriteAlarms(1, new string('d', 39) + "xyz");

            Run("5", "alarms.xml", "1", "user", "secret", "127.0.0.1", "1883", "/cart", "3");

            Assert.Equal(1, Query("SELECT COUNT(*) FROM Channels WHERE Number = 5002 AND Description = $value AND TxPriority = 2", new string('d', 39) + "x"));
        }

        [Fact]
        public void ChannelsRunOverIntoNewBoardsAndTheNextVXP()
        {
            WriteAlarms(899, "Alarm");

            // 899 alarms fill channels 5002 to 5899 across boards 0 to 8 of VXP5, 898 in all. The
            // last alarm spills to 6000 on board 0 of a new VXP6, giving ten boards and 99 skipped
            // channels on VXP6.
            string output = Run("5", "alarms.xml", "899", "user", "secret", "127.0.0.1", "1883", "/cart", "2");

            Assert.Contains("VXP6 is created !!!", output);
            JsonElement mappings = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "MQTTAlarmConfig.json"))).RootElement.GetProperty("AlarmMappings");
            Assert.Equal(5099u, mappings[97].GetProperty("ChannelNumber").GetUInt32());
            Assert.Equal(5100u, mappings[98].GetProperty("ChannelNumber").GetUInt32());
            Assert.Equal(6000u, mappings[898].GetProperty("ChannelNumber").GetUInt32());
            Assert.Equal(1, Query("SELECT COUNT(*) FROM Boards WHERE Number = 60 AND XProcessorNumber = 6 AND BoardNumber = 0"));
            Assert.Equal(10, Query("SELECT COUNT(*) FROM Boards"));
            Assert.Equal(99, Query("SELECT COUNT(*) FROM Channels WHERE XProcessorNumber = 6 AND Skip = 1"));
        }
    }
}
