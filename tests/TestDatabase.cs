/*
 * Recreates the test database, copies the test build and this run's config into a folder of its
 * own, and starts the program there under Mono. The fixture is ready only once the program's
 * output says it is serving; Dispose ends the program by closing its standard input. Through
 * ProgramCollection, every class marked [Collection("Program")] shares this one fixture, so all of
 * them use one database and one program. Db runs SQL for the tests, and each call opens its own
 * handler and disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

namespace Lordalia.Tests
{
    /// <summary>
    /// One fresh database (lordalia_test) for the whole run, given its schema by the program's own start: WEBHOST.exe runs
    /// under Mono from a folder of its own, with this run's config and the old.host it ships (so it hosts the legacy WCF service too).
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// If the environment value is not a number, Int32.Parse throws while the class
        /// initialises, so no test in the collection can run.
        /// </summary>
        public static readonly int Port = Int32.Parse(Environment.GetEnvironmentVariable("LORDALIA_TEST_PORT") ?? "18523");
        public static readonly string Address = "http://localhost:" + Port;
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "program");
        readonly Process mProgram;

        public ProgramFixture()
        {
            // Only the Database key of the Lordalia connection string is used; it names the
            // database that is dropped and recreated.
            string lDatabase = new DbConnectionStringBuilder() { ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Lordalia"].ConnectionString }["Database"].ToString();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler("postgres"))
            {
                // WITH (FORCE) makes PostgreSQL end other sessions on the database first, so open
                // connections don't block the drop.
                lDb.CreateCommand("DROP DATABASE IF EXISTS " + lDatabase + " WITH (FORCE)");
                lDb.ExecuteNonQuery();
                lDb.CreateCommand("CREATE DATABASE " + lDatabase);
                lDb.ExecuteNonQuery();
            }
            Directory.CreateDirectory(Folder);
            // Files are copied with overwrite, so a folder that already exists is refreshed
            // instead of failing on files already there.
            foreach (string lFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(lFile, Path.Combine(Folder, Path.GetFileName(lFile)), true);
            }
            // .NET reads an executable's settings from a file named after it, so this puts the
            // test run's settings where WEBHOST.exe looks for them.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(Folder, "WEBHOST.exe.config"), true);
            // File.Delete does nothing if the file is absent. Clearing the log means Log returns
            // only lines written in this run.
            File.Delete(Path.Combine(Folder, "Lordalia.log"));
            mProgram = StartProgram(Address);
            string lLine;
            // Reads the program's output until the ready line. ReadLine returns null once the
            // program exits, which ends the loop with lLine null and fails the assert that
            // follows.
            while ((lLine = mProgram.StandardOutput.ReadLine()) != null && !lLine.StartsWith("Web Server running"))
            {
            }
            Assert.NotNull(lLine);
        }

        /// <summary>Starts the program at an address; it runs until its input is closed.</summary>
        public static Process StartProgram(string pAddress)
        {
            ProcessStartInfo lStart = new ProcessStartInfo("mono", "WEBHOST.exe " + pAddress)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            return Process.Start(lStart);
        }

        public static string Log()
        {
            return File.ReadAllText(Path.Combine(Folder, "Lordalia.log"));
        }

        public void Dispose()
        {
            mProgram.StandardInput.Close();
            // Returns after 20 seconds even if the program has not exited yet.
            mProgram.WaitForExit(20000);
        }
    }

    /// <summary>
    /// xUnit creates the fixture once for the whole collection, disposes it after the collection's
    /// last test, and runs the collection's tests one at a time.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    public static class Db
    {
        /// <summary>A venue where the database has none yet.</summary>
        public static void EnsureVenue()
        {
            if (Rows("SELECT VenueID FROM SdVenue").Count == 0)
            {
                Execute("INSERT INTO SdVenue (Name) VALUES ('Test Venue')");
            }
        }

        public static int Execute(string pSQL)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL);
                return lDb.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string pSQL)
        {
            List<object[]> lRows = new List<object[]>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        // GetValues fills one slot per column and puts DBNull.Value where the
                        // value is SQL NULL.
                        object[] lRow = new object[lReader.FieldCount];
                        lReader.GetValues(lRow);
                        lRows.Add(lRow);
                    }
                }
            }
            // An empty result gives an empty list, so callers should index [0][0] only where a row
            // must exist.
            return lRows;
        }
    }
}
