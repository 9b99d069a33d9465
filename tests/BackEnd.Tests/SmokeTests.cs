using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class SmokeTests : DatabaseTest
    {
        [Fact]
        public void MovementReasons()
        {
            Run("INSERT INTO PCMEPMOVR (MovementReason, StartDate, EndDate, MovementReasonDesc, MovementType) VALUES ('01', '20000101', '99991231', 'Hire', 'H'), ('02', '20000101', '20001231', 'Old', 'H')");
            Assert.Equal(new[] { "01" }, Column(LoadDataSet.Instance.PDSMOVREASON("H"), "MovementReason"));
        }
    }
}
