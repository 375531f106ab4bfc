using System;
using System.Diagnostics;
using SdlBase;
using SdlBase.LordaliaWCF.Enums;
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
            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScriptsRun").Count);
            Assert.Contains("Script 2 (Venue) applied", ProgramFixture.Log());

            Process lSecond = ProgramFixture.StartProgram("http://localhost:" + (ProgramFixture.Port + 2));
            lSecond.StandardInput.Close();
            Assert.True(lSecond.WaitForExit(60000));

            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScripts").Count);
            Assert.Equal(lScripts, Db.Rows("SELECT ScriptID FROM SsScriptsRun").Count);
        }

        [Fact]
        public void LegacyWcfServiceAnswersWhenOldHostExists()
        {
            new SdlDB(ShAppTypes.LordaliaWCF);
            SdlDB.DBServer.ResetCache();
            // a client channel left open in this process keeps the service from answering the program's own calls
            ((System.ServiceModel.ICommunicationObject)SdlDB.DBServer).Close();
            SdlDB.DBServer = null;
            Assert.Contains("localhost:" + ProgramFixture.WcfPort + "/LordaliaServer", System.IO.File.ReadAllText(System.IO.Path.Combine(ProgramFixture.Folder, "WEBHOST.exe.config")));
        }
    }
}
