/*
 * Checks on the test database that a reader over a missing table throws and leaves the provider
 * not available, both outside and inside a transaction, and that the transaction still commits the
 * insert made after that failure.
 */
using System;
using DBML;
using DBML.Provider;
using Xunit;

namespace Tests.DataLayer
{
    /// <summary>The providers' own calls, on SQLite.</summary>
    [Collection("DBCore")]
    public class ProviderTests : DbTest
    {
        [Fact]
        public void FailedReaderLeavesConnectionClosedAndProviderUsable()
        {
            IProvider p = DBCore.getInstance();
            Assert.ThrowsAny<Exception>(() => p.RunReader("SELECT * FROM Missing"));
            Assert.False(p.IsAvailable());

            p.BeginTransaction();
            Assert.ThrowsAny<Exception>(() => p.RunReader("SELECT * FROM Missing"));
            p.Run("INSERT INTO Owner(Name) VALUES('kept')");
            p.CommitTransaction();
            // Exactly one Owner row shows the failed reader neither rolled back nor broke the open
            // transaction.
            Assert.False(p.IsAvailable());
            Assert.Equal(1L, p.RunLong("SELECT COUNT(*) FROM Owner"));
        }
    }
}
