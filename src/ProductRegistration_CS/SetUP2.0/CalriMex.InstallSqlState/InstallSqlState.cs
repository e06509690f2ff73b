/*
 * Loads an SQL script embedded in the assembly, replaces a fixed token in it with the given
 * database name, and runs it against the given connection. The script is cut into batches at lines
 * beginning with GO. All batches run in order inside one transaction, so a SQL error in any batch
 * undoes the earlier ones.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Reflection;

namespace CalriMex.InstallSqlState
{
    public class InstallSqlState
    {
        public void ExecuteSql(string sqlConnectionString, string dbName)
        {
            string scriptFile;
            try
            {
                // Get the assembly holding the sql scripts
                Assembly asm = Assembly.GetExecutingAssembly();

                Stream scriptStream = asm.GetManifestResourceStream("CalriMex.InstallSqlState.Resources.sqlstate_install.sql");

                // Read the sql script into a string

                Byte[] scriptBytes = new byte[scriptStream.Length];
                scriptStream.Position = 0;
                scriptStream.Read(scriptBytes, 0, (int)scriptStream.Length);
                scriptFile = Encoding.ASCII.GetString(scriptBytes);
                // Every case-sensitive occurrence of "CalriMex" in the script becomes dbName.
                scriptFile = scriptFile.Replace("CalriMex", dbName);
            }
            catch
            {
                // Any failure while loading or decoding the resource leaves the script empty, so
                // the method returns without opening a connection.
                scriptFile = "";
            }

            if (string.IsNullOrEmpty(scriptFile))
                return;

            // Multiline lets ^ match at each line start, so any line starting with GO in any case
            // splits batches; the GO itself is dropped.
            Regex regex = new Regex("^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string[] commands = regex.Split(scriptFile);

            using (SqlConnection conn = new SqlConnection(sqlConnectionString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();

                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.Transaction = tran;

                    // Execute the sql statement(s) one by one
                    foreach (string command in commands)
                    {
                        // Splitting yields empty pieces, for example when the script starts with
                        // GO; these are skipped.
                        if (command.Length > 0)
                        {
                            cmd.CommandText = command;
                            cmd.CommandType = System.Data.CommandType.Text;

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException)
                            {
                                // Rolling back before rethrowing discards every earlier batch, so
                                // a failed run commits nothing.
                                tran.Rollback();
                                throw;
                            }
                        }
                    }
                }

                tran.Commit();
                conn.Close();
            }
        }

    }
}
