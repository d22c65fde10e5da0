using System;
using ControllerStandIn;
using OscilloscopeBase.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the "Controller" collection share one controller stand-in.
    /// </summary>
    [CollectionDefinition("Controller")]
    public class ControllerCollection : ICollectionFixture<ControllerFixture> { }

    /// <summary>
    /// Starts the controller stand-in on a free loopback port and points ScopeComMgr at it.
    /// </summary>
    public class ControllerFixture : IDisposable
    {
        public StandInServer Server { get; }

        public ControllerFixture()
        {
            Server = new StandInServer(0);
            ScopeComMgr.ComMgrServerPort = Server.Port;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
