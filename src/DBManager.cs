using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace iKeeperService
{
    /// <summary>
    /// The service's SQLite database in Constant.APP_DB_FILE. schema.sql beside the program creates
    /// the tables that are missing when the database is opened.
    /// </summary>
    class DBManager
    {
        private string connectionString;

        public DBManager()
        {
            // SQLite creates a missing database file but not a missing folder, so the folder has
            // to exist before the first open.
            Directory.CreateDirectory(Constant.APP_DATA_PATH);
            connectionString = new SqliteConnectionStringBuilder { DataSource = Constant.APP_DB_FILE }.ToString();
            // This runs on every construction. ExecuteScalar runs each statement in the script,
            // and its result is thrown away.
            scalar(File.ReadAllText(Path.Combine(Constant.APP_DIR, "schema.sql")));
        }

        private T run<T>(string sql, Func<SqliteCommand, T> action, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // The action runs while the connection is still open, so a reader must be used up
                // inside it.
                return action(cmd);
            }
        }

        // A missing row gives null, which Convert.ToInt32 turns into 0.
        private object scalar(string sql, params object[] values)
        {
            return run(sql, cmd => cmd.ExecuteScalar(), values);
        }

        public ConfigInfo selectConfig()
        {
            // Only the first row is read. With no row, the caller gets a new ConfigInfo with its
            // default values.
            return run("SELECT limit_type, email, shutdown_mode, shutdown_delay FROM config", cmd => {
                ConfigInfo config = new ConfigInfo();
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        config.limit_type = reader.GetInt32(0);
                        // A NULL or non-text value gives null here rather than throwing.
                        config.email = reader[1] as string;
                        config.shutdown_mode = reader[2] as string;
                        config.shutdown_delay = reader.GetInt32(3);
                    }
                }
                return config;
            });
        }

        public int selectQuota()
        {
            return Convert.ToInt32(scalar("SELECT quota FROM config"));
        }

        public bool isPaused()
        {
            // Only a stored 1 means paused. A missing row, 0 or any other number means not paused.
            return Convert.ToInt32(scalar("SELECT paused FROM config")) == 1;
        }

        public bool isQuota(string date)
        {
            // Tells the caller whether to insert a row for the date or update the existing one.
            return Convert.ToInt32(scalar("SELECT COUNT(*) FROM use_quota WHERE date = @p0", date)) > 0;
        }

        public int selectUseQuota(string date)
        {
            return Convert.ToInt32(scalar("SELECT count FROM use_quota WHERE date = @p0", date));
        }

        public void insertUseQuota(string date, string time, int count)
        {
            scalar("INSERT INTO use_quota (date, time, count) VALUES (@p0, @p1, @p2)", date, time, count);
        }

        public void updateUseQuota(string date, string time, int count)
        {
            // Rewrites every row with that date. When no row has that date, nothing changes and
            // nothing is raised.
            scalar("UPDATE use_quota SET time = @p1, count = @p2 WHERE date = @p0", date, time, count);
        }

        public int cntDayConfig(string day, int hour)
        {
            return Convert.ToInt32(scalar("SELECT COUNT(*) FROM day_config WHERE day = @p0 AND hour = @p1", day, hour));
        }
    }
}
