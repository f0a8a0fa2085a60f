CREATE TABLE IF NOT EXISTS config (limit_type INTEGER, email TEXT, shutdown_mode TEXT, shutdown_delay INTEGER, quota INTEGER, paused INTEGER);
CREATE TABLE IF NOT EXISTS use_quota (date TEXT PRIMARY KEY, time TEXT, count INTEGER);
CREATE TABLE IF NOT EXISTS day_config (day TEXT, hour INTEGER);
