/*
 * Runs InstallSqlState.ExecuteSql against a python3 stub server and checks the stub's remaining
 * stdout for USE, COMMIT and ROLLBACK text.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using Xunit;

namespace CalriMex.InstallSqlState.Tests
{
    public class InstallSqlStateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts its own stub.
        /// </summary>
        private readonly Process server = Process.Start(new ProcessStartInfo("python3", AppContext.BaseDirectory + "../../../../stubs/sqlserver.py Sales") { RedirectStandardOutput = true });

        private void Install(string dbName)
        {
            // The stub's first stdout line supplies the port after the comma.
            new InstallSqlState().ExecuteSql("Server=127.0.0.1," + server.StandardOutput.ReadLine() + ";User ID=sa;Password=sa", dbName);
        }

        private string Output()
        {
            // Killing first lets ReadToEnd reach end of stream rather than wait on a live process.
            Dispose();
            return server.StandardOutput.ReadToEnd();
        }

        public void Dispose()
        {
            server.Kill();
        }

        [Fact]
        public void InstallsScriptIntoDatabaseAndCommits()
        {
            Install("Sales");
            string output = Output();
            Assert.Contains("USE [Sales]", output);
            Assert.EndsWith("COMMIT\n", output);
        }

        [Fact]
        public void RollsBackAndThrowsWhenDatabaseIsMissing()
        {
            // "Missing" differs from the "Sales" name passed to the stub.
            Assert.Throws<SqlException>(() => Install("Missing"));
            string output = Output();
            Assert.Contains("ROLLBACK", output);
            Assert.DoesNotContain("COMMIT", output);
        }
    }
}
