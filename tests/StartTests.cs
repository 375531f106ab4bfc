/*
 * Checks program start-up against the shared database: each script is applied and recorded, and a
 * second start adds neither scripts nor records. It also checks that the legacy WCF service
 * answers on the port stored in old.host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using SdlBase.LordaliaWCF;
using Xunit;

namespace Lordalia.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void StartAppliesEveryScriptOnceAndRecordsThem()
        {
            int lScripts = Db.Rows("SELECT ScriptID FROM SsScripts").Count;
            Assert.True(lScripts >= 2);
            // After the fixture's start, SsScriptsRun holds as many records as SsScripts holds
            // scripts.
            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScriptsRun").Count);
            Assert.Contains("Script 2 (Venue) applied", ProgramFixture.Log());

            // A second instance on another port runs the same start-up; closing its input lets it
            // finish, and neither count may grow afterwards.
            Process lSecond = ProgramFixture.StartProgram("http://localhost:" + (ProgramFixture.Port + 2));
            lSecond.StandardInput.Close();
            Assert.True(lSecond.WaitForExit(60000));

            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScripts").Count);
            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScriptsRun").Count);
        }

        [Fact]
        public void LegacyWcfServiceAnswersAtOldHostsPort()
        {
            string lAddress = "http://localhost:" + File.ReadAllText(Path.Combine(ProgramFixture.Folder, "old.host")).Trim() + "/LordaliaServer";
            ILordaliaServer lServer = new ChannelFactory<ILordaliaServer>(new BasicHttpBinding(), new EndpointAddress(lAddress)).CreateChannel();
            lServer.ResetCache();
            // a client channel left open in this process keeps the service from answering the program's own calls
            ((ICommunicationObject)lServer).Close();
        }
    }
}
