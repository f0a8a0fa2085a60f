using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Xunit;

// The tests share the service's one database file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iKeeperService.Tests
{
    public class CopServiceTests
    {
        class TestService : CopService
        {
            public void Tick()
            {
                Execute();
            }
        }

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh service.
        /// Building it also runs schema.sql, so the tables exist before Setup.
        /// </summary>
        private TestService service = new TestService();

        // Empties the tables, then sets one config row.
        private static void Setup(int limitType, int shutdownDelay, int quota, int paused)
        {
            // The INSERT names no columns, so it relies on the column order of config in
            // schema.sql.
            Sql("DELETE FROM config; DELETE FROM use_quota; DELETE FROM day_config;" +
                "INSERT INTO config VALUES (@p0, '', '1', @p1, @p2, @p3)", limitType, shutdownDelay, quota, paused);
        }

        // Adds an allowed-hours rule for the current day and hour.
        private static void AllowThisHour()
        {
            // The day is the first three letters of DayOfWeek in upper case, for example MON. The
            // hour runs from 0 to 23.
            Sql("INSERT INTO day_config VALUES (@p0, @p1)", DateTime.Now.DayOfWeek.ToString().Substring(0, 3).ToUpper(), DateTime.Now.Hour);
        }

        private static object Sql(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + Constant.APP_DB_FILE))
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                // SQLite integers come back as long, hence 1L and 2L in the asserts.
                return cmd.ExecuteScalar();
            }
        }

        // Runs one tick and gives what it wrote to standard output: the WMI stand-in's shutdown line.
        private string Tick()
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                service.Tick();
            }
            finally
            {
                // Restored in finally, so a throwing tick does not leave later tests writing into
                // this buffer.
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        [Fact]
        public void MinuteQuotaCountsEachTickAndShutsDownAtTheLimit()
        {
            // Quota 2 minutes: the first tick counts 1, and the second reaches 2 and shuts down.
            Setup(1, 0, 2, 0);

            Assert.DoesNotContain("Win32Shutdown", Tick());
            Assert.Equal(1L, Sql("SELECT count FROM use_quota"));

            Assert.Contains("Win32Shutdown Flags=1", Tick());
            Assert.Equal(2L, Sql("SELECT count FROM use_quota"));
        }

        [Fact]
        public void AllowedHoursKeepTheMachineUpInsideARule()
        {
            Setup(2, 0, 0, 0);
            AllowThisHour();

            Assert.DoesNotContain("Win32Shutdown", Tick());
        }

        [Fact]
        public void AllowedHoursShutDownAfterTheDelayOutsideTheRules()
        {
            // A delay of 1: the first tick outside every rule waits, and the second shuts down.
            Setup(2, 1, 0, 0);

            Assert.DoesNotContain("Win32Shutdown", Tick());
            Assert.Contains("Win32Shutdown Flags=1", Tick());
        }

        [Fact]
        public void AllowedHoursCountTheDelayAgainAfterAnAllowedHour()
        {
            // After a tick inside an allowed hour, the delay starts over, so one tick waits again.
            Setup(2, 1, 0, 0);
            Tick();
            AllowThisHour();
            Tick();
            Sql("DELETE FROM day_config");

            Assert.DoesNotContain("Win32Shutdown", Tick());
            Assert.Contains("Win32Shutdown Flags=1", Tick());
        }

        [Fact]
        public void AllowedHoursShutDownWhenTheDelayIsLoweredMidCount()
        {
            // Two ticks are counted against a delay of 3. Lowering it to 0 makes the next tick
            // shut down.
            Setup(2, 3, 0, 0);
            Tick();
            Tick();
            Sql("UPDATE config SET shutdown_delay = 0");

            Assert.Contains("Win32Shutdown Flags=1", Tick());
        }

        [Fact]
        public void PausedTickCountsNothingAndShutsNothingDown()
        {
            Setup(1, 0, 0, 1);

            Assert.DoesNotContain("Win32Shutdown", Tick());
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM use_quota"));
        }

        [Fact]
        public void NtpTimeComesFromTheFirstServerThatAnswers()
        {
            NtpInfo ntp = Util.getTimeNTP("no-such-host.invalid,127.0.0.1", -9);

            Assert.True(ntp.isSuccess);
            Assert.Equal("127.0.0.1", ntp.server);
            Assert.InRange((ntp.date - DateTime.Now.AddHours(-9)).TotalSeconds, -5, 5);

            Assert.False(Util.getTimeNTP("no-such-host.invalid,127.0.0.2", -9).isSuccess);
        }

        [Fact]
        public void NtpRepliesThatCantBeUsedAreRefused()
        {
            // Header bytes 0 and 1: a usable reply (leap 0, version 4, Server mode, stratum 8), then
            // leap indicator Alarm, a reply in Client mode and stratum Unspecified.
            byte[][] headers = { new byte[] { 0x24, 8 }, new byte[] { 0xE4, 8 }, new byte[] { 0x23, 8 }, new byte[] { 0x24, 0 } };
            bool[] usable = { true, false, false, false };
            for (int i = 0; i < headers.Length; i++)
            {
                // Binding port 123 can need elevated rights. The 5000 ms wait outlasts the
                // client's 3000 ms timeout.
                using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 123)))
                {
                    server.Client.ReceiveTimeout = 5000;
                    // Started only after the bind, so the request is not lost.
                    Task<NtpInfo> ntp = Task.Run(() => Util.getTimeNTP("127.0.0.3", -9));
                    IPEndPoint client = null;
                    server.Receive(ref client);
                    byte[] reply = new byte[48];
                    headers[i].CopyTo(reply, 0);
                    server.Send(reply, reply.Length, client);
                    Assert.Equal(usable[i], ntp.Result.isSuccess);
                }
            }
        }
    }
}
