using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DataAdapter.MQTTAlarm
{
    /// <summary>
    /// Settings of the MQTT alarm adapter: the broker, the cart, the reserved channels and the
    /// channel of each alarm.
    /// </summary>
    public class MQTTAlarmConfig
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServerIp { get; set; }
        public int ServerPort { get; set; }
        public string CartPath { get; set; }
        public int DiagnosticChannel { get; set; }
        public int CommonChannel { get; set; }
        public List<AlarmMapping> AlarmMappings { get; set; }

        /// <summary>
        /// Writes the whole config as indented JSON to the file.
        /// </summary>
        public static void CreateJsonFile(MQTTAlarmConfig config, string fileName)
        {
            File.WriteAllText(fileName, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    /// <summary>
    /// An alarm and the number of the channel that carries it; 0 where it has none.
    /// </summary>
    public class AlarmMapping
    {
        public string AlarmName { get; set; }
        public UInt32 ChannelNumber { get; set; }
    }
}
