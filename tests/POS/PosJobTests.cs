using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.POS
{
    /// <summary>The jobs of issue 3, each through the program's own action over HTTP.</summary>
    [Collection("Program")]
    public class PosJobTests
    {
        [Fact]
        public void ActionFilterResetsTheCacheOnEachRequest()
        {
            Basics();
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=7001");
            Assert.Equal(7001, (int)Get("GetPOSRemoteReservationsSetup")["IPPort"]);
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=7002");
            Assert.Equal(7002, (int)Get("GetPOSRemoteReservationsSetup")["IPPort"]);
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=NULL");
        }

        [Fact]
        public void UserFloatIsSetAndAFloatOfZeroIsRefused()
        {
            Basics();
            Assert.True((bool)Get("UpdateUserFloat", "pFloatAmount=250.50&pUserID=" + kUser));
            Assert.Equal(250.50m, Convert.ToDecimal(Scalar("SELECT FloatAmount FROM SdUsers WHERE UserID=" + kUser)));
            Assert.False((bool)Get("UpdateUserFloat", "pFloatAmount=0&pUserID=" + kUser));
        }
    }
}
