/*
 * Exercises DataLayer's CommandSql and TransactionSql against a Prova table that each test creates
 * in a fresh TestEnv folder. Rows go in through named parameters and are read back with
 * ExecuteSelect and ExecuteScalar. The tests also check that a command leaves its connection
 * closed and that only a committed transaction's rows remain.
 */
using System;
using System.Data;
using DataLayer;
using Xunit;

// DataLayer through DbProviderFactories, as VELMERIX_Server reaches its database.
public class DataLayerTests
{
    private static void NewTable()
    {
        TestEnv.NewFolder();
        new CommandSql("CREATE TABLE Prova (Id INTEGER PRIMARY KEY, Message TEXT, Code INT)").ExecuteNonQuery();
    }

    /// <summary>
    /// Binds both values by name before executing. A null code is passed as it is, and the first
    /// test counts it back as one NULL row.
    /// </summary>
    private static void Insert(CommandSql cmd, string message, object code)
    {
        cmd.AddParameter("@Message", DbType.String, message);
        cmd.AddParameter("@Code", DbType.Int32, code);
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void CommandSqlInsertsSelectsAndCountsWithParameters()
    {
        NewTable();
        Insert(new CommandSql("INSERT INTO Prova (Message, Code) VALUES (@Message, @Code)"), "timeout", 7);
        Insert(new CommandSql("INSERT INTO Prova (Message, Code) VALUES (@Message, @Code)"), "refused", null);

        CommandSql select = new CommandSql("SELECT Message, Code FROM Prova WHERE Message = @Message");
        select.AddParameter("@Message", DbType.String, "timeout");
        DataTable dt = select.ExecuteSelect();
        Assert.Single(dt.Rows);
        Assert.Equal(7, dt.Rows[0]["Code"]);

        CommandSql nulls = new CommandSql("SELECT COUNT(*) FROM Prova WHERE Code IS NULL");
        Assert.Equal(1, nulls.ExecuteScalar());
        // ExecuteSelect has already returned its table, and the command's own connection is
        // expected back in the Closed state.
        Assert.Equal(ConnectionState.Closed, select.dbc.Connection.State);
    }

    [Fact]
    public void TransactionCommitsOrRollsBack()
    {
        NewTable();
        TransactionSql committed = new TransactionSql();
        Insert(committed.CreateCommand("INSERT INTO Prova (Message, Code) VALUES (@Message, @Code)"), "kept", 1);
        committed.CommitTransaction();

        TransactionSql rolledBack = new TransactionSql();
        Insert(rolledBack.CreateCommand("INSERT INTO Prova (Message, Code) VALUES (@Message, @Code)"), "dropped", 2);
        // The open transaction already sees its own uncommitted row, so the committed "kept" row
        // plus "dropped" gives 2.
        Assert.Equal(2, rolledBack.ExecuteScalar(rolledBack.CreateCommand("SELECT COUNT(*) FROM Prova")));
        rolledBack.RollbackTransaction();

        DataTable dt = new CommandSql("SELECT Message FROM Prova").ExecuteSelect();
        Assert.Single(dt.Rows);
        Assert.Equal("kept", dt.Rows[0]["Message"]);
    }
}
