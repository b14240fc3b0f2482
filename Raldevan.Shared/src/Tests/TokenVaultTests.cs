/*
 * Checks that TokenVault stores the three tokens passed to UpdateTokens and returns the same
 * values through its properties. The token key names come from a mocked environment that the vault
 * reaches through the status manager.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Security;
using Moq;
using NUnit.Framework.Legacy;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;


[TestFixture]
public class TokenVaultTests
{
    [Test]
    public void TestSaveAndRetrieveTokens()
    {
        var loggerMock = new Mock<ILogger>();
        var statusManager = new Mock<IStatusManager>();
        var featureManager = new Mock<IFeatureManager>();
        var raldevanEnvironment = new Mock<IRaldevanEnvironment>();
        raldevanEnvironment.Setup(x => x.AccessTokenKey).Returns("accessTokenKey");
        raldevanEnvironment.Setup(x => x.RefreshTokenKey).Returns("refreshTokenKey");
        raldevanEnvironment.Setup(x => x.IdTokenKey).Returns("idTokenKey");
        // The vault gets its environment, and so the key names, only through the status manager
        // mock.
        statusManager.Setup(x => x.RaldevanEnvironment).Returns(raldevanEnvironment.Object);
        
        var vault = new TokenVault(statusManager.Object, loggerMock.Object, featureManager.Object);
        // The values are checked right after the update, in the same order as the arguments.
        vault.UpdateTokens("accessTokenValue", "refreshTokenValue", "idTokenValue");

        ClassicAssert.AreEqual("accessTokenValue", vault.AccessToken);
        ClassicAssert.AreEqual("refreshTokenValue", vault.RefreshToken);
        ClassicAssert.AreEqual("idTokenValue", vault.IdToken);
    }
}
