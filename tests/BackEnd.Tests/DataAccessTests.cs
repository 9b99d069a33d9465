/*
 * Checks the IDatabase from DatabaseFactory and SolreraDataTable on three points: errors from a
 * failing statement, batches that go on after their first result set, and Save matching rows on
 * the table's key fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;
using Xunit;

namespace BackEnd.Tests
{
    public class DataAccessTests : DatabaseTest
    {
        [Fact]
        public void AFailingStatementLeavesItsMessageAndAnswersNoRows()
        {
            IDatabase database = DatabaseFactory.Create();
            string message = "";

            // A bad column is expected to give no rows, with the error text, which names the
            // column, left in the message.
            Assert.Empty(database.GetDataDictionaryByQuery("SELECT Missing FROM PHRPA0001", ref message));
            Assert.Contains("Missing", message);
            // ToList enumerates inside the lambda, so an error raised only while the rows are read
            // is caught as well.
            Assert.ThrowsAny<Exception>(() => database.GetData("NOSUCHTABLE", new List<WhereClause>()).ToList());
        }

        [Fact]
        public void StatementsAfterTheFirstResultSetStillRun()
        {
            Run("INSERT INTO PHRPA0015 (EmployeeID) VALUES ('E1')");
            string message;

            // The rows returned are the selected ones, and the empty table afterwards shows that
            // the DELETE in the same batch also ran.
            var rows = DatabaseFactory.Create().GetDataDictionaryByQuery("SELECT EmployeeID FROM PHRPA0015 DELETE FROM PHRPA0015", out message);

            Assert.Equal(new[] { "E1" }, Column(rows, "EmployeeID"));
            Assert.Equal("", message);
            Assert.Empty(Query("SELECT * FROM PHRPA0015"));
        }

        [Fact]
        public void SaveUpdatesEachRowMatchedOnTheTableKey()
        {
            Run("INSERT INTO PHRELERLOG (EmployeeID, TrainingType, TrainingEvent, LastSequence) VALUES ('E1', 'DT1', 'EV1', '1'), ('E1', 'DT1', 'EV2', '1')");
            IDatabase database = DatabaseFactory.Create();
            SolreraDataTable table = new SolreraDataTable(database, "PHRELERLOG");
            table.FieldStructure = database.GetTableStructure("PHRELERLOG").ToList();
            // Both seeded rows share EmployeeID and TrainingType, so only the TrainingEvent key
            // field picks EV2 for the new LastSequence of 7.
            table.UpdateDataRows = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "EmployeeID", "E1" }, { "TrainingType", "DT1" }, { "TrainingEvent", "EV2" }, { "LastSequence", "7" } }
            };

            table.Save();

            Assert.Equal(new[] { "EmployeeID", "TrainingType", "TrainingEvent" }, table.FieldStructure.Where(f => f.IsKey).Select(f => f.FieldName));
            Assert.Equal(new[] { "1", "7" }, Column(Query("SELECT LastSequence FROM PHRELERLOG ORDER BY TrainingEvent"), "LastSequence"));
            table = new SolreraDataTable(database, "PHRPA0015") { FieldStructure = database.GetTableStructure("PHRPA0015").ToList() };
            // Saving PHRPA0015 with nothing but its structure set is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => table.Save());
        }
    }
}
