/*
 * Checks which absence types and day types LoadDataSet returns for an employee, using seeded
 * absence types and quota rows that give E1 the AL quota type and E2 the LL one.
 */
using System.Linq;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class AbsenceTests : DatabaseTest
    {
        public AbsenceTests()
        {
            Run(@"INSERT INTO PHRTMABSTYP (AbsenceType, StartDate, EndDate, AbsenceTypeDesc, AbsenceQuotaType, QuotaDeduction) VALUES
                    ('0100', '20000101', '99991231', 'Annual', 'AL', 'Y'), ('0200', '20000101', '99991231', 'Sick', '', 'N'),
                    ('0300', '20000101', '99991231', 'Long', 'LL', 'Y'), ('0400', '20000101', '20001231', 'Expired', 'AL', 'Y');
                  INSERT INTO PHRPA0017 (EmployeeID, StartDate, EndDate, AbsenceQuotaType, StartDeduction, EndDeduction) VALUES
                    ('E1', '20000101', '99991231', 'AL', '20000101', '99991231'), ('E2', '20000101', '99991231', 'LL', '20000101', '99991231')");
        }

        [Fact]
        public void AbsenceTypesFollowTheEmployeesQuotas()
        {
            // Of the four types only 0100 is expected for E1, so the expired 0400, the
            // non-deducting 0200 and the LL type 0300 all stay out.
            Assert.Equal(new[] { "0100" }, Column(LoadDataSet.Instance.PDSTMABSENTYPE("E1"), "AbsenceType"));
            // This lookup keeps 0400 and 0200 but still drops 0300; sorting keeps the row order
            // out of the check.
            Assert.Equal(new[] { "0100", "0200", "0400" }, Column(LoadDataSet.Instance.PDSTMABSENCETYPEWF("E1"), "AbsenceType").OrderBy(t => t));
            // For E2 the two AL types drop out and 0200 stays.
            Assert.Equal(new[] { "0200", "0300" }, Column(LoadDataSet.Instance.PDSHRTMABSTYP("E2," + Today + "," + Today), "AbsenceType"));
        }

        [Fact]
        public void DayTypeFallsBackToTheWorkScheduleCalendar()
        {
            Run(@"INSERT INTO PHRPA0125 (EmployeeID, StartDate, EndDate, DayType) VALUES ('E1', '20261201', '20261201', 'HOL');
                  INSERT INTO PHRPA0025 (EmployeeID, StartDate, EndDate, WorkScheduleType) VALUES ('E2', '20261202', '20261202', 'WS5');
                  INSERT INTO PHRTMWSCAL (WorkScheduleType, DateSpecified, DayType) VALUES ('WS5', '20261202', 'OFF'), ('WS6', '20261202', 'ON')");

            Assert.Equal(new[] { "HOL" }, Column(LoadDataSet.Instance.PDSTMDAYTYPE("EmployeeID[=]E1,StartDate[=]20261201"), "DayType"));
            // E2 has no day type row, so its day type comes from the calendar of its schedule WS5,
            // not from the WS6 entry for the same date.
            Assert.Equal(new[] { "OFF" }, Column(LoadDataSet.Instance.PDSTMDAYTYPE("EmployeeID[=]E2,StartDate[=]20261202"), "DayType"));
            Assert.Empty(LoadDataSet.Instance.PDSTMDAYTYPE("EmployeeID[=]E3,StartDate[=]20261202"));
        }
    }
}
