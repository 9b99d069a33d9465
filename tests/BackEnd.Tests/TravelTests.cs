/*
 * Checks travel-entitlement lookups keyed by a comma-separated employee ID, date and travel type,
 * sometimes followed by currency and cost type. The constructor gives E1 company C1, payroll class
 * PC, grade G3, travel grade TG and travel class TC. It also seeds rate tables in which '*' stands
 * for any company, type, grade or class. Only rows that match E1's values or '*' and are valid on
 * the given date are expected.
 */
using System.Linq;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class TravelTests : DatabaseTest
    {
        public TravelTests()
        {
            // K3 belongs to company C2 and one K1 rate has ended, so E1 should see the current K1
            // rate of 100 and the wildcard K2 rate. EUR has no rate at all.
            Run(@"INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, CompanyID, EmployeeStatus) VALUES ('E1', '20000101', '99991231', 'C1', '01');
                  INSERT INTO PHRPA0003 (EmployeeID, StartDate, EndDate, PayrollClass, PayrollGrade) VALUES ('E1', '20000101', '99991231', 'PC', 'G3');
                  INSERT INTO PHRPA0060 (EmployeeID, StartDate, EndDate, TravelGrade, TravelClass) VALUES ('E1', '20000101', '99991231', 'TG', 'TC');
                  INSERT INTO PHRTVTOCOST (CompanyID, TravelType, TravelGrade, TravelClass, Currency, CostType, StartDate, EndDate, Amount) VALUES
                    ('C1', 'DOM', 'TG', 'TC', 'IDR', 'K1', '20000101', '99991231', 100), ('*', '*', '*', '*', 'USD', 'K2', '20000101', '99991231', 50),
                    ('C2', 'DOM', 'TG', 'TC', 'IDR', 'K3', '20000101', '99991231', 70), ('C1', 'DOM', 'TG', 'TC', 'IDR', 'K1', '20000101', '20001231', 90);
                  INSERT INTO PHRTVCOSTYP (CostType, CostTypeDesc, Wagetype, IsCountDay, CountDay) VALUES ('K1', 'Meals', 'W1', '1', 3), ('K2', 'Taxi', 'W2', '0', 0), ('K3', 'Hotel', 'W3', '0', 0);
                  INSERT INTO PHRPYCURR (Currency, CurrencyDescription) VALUES ('IDR', 'Rupiah'), ('USD', 'Dollar'), ('EUR', 'Euro');
                  INSERT INTO PHRTVTOEMP (CompanyID, PayrollClass, PayrollGrade, StartDate, EndDate, TravelType) VALUES ('*', 'PC', '*', '20000101', '99991231', 'DOM'), ('C1', 'PX', '*', '20000101', '99991231', 'INT');
                  INSERT INTO PHRTVTOROUTE (CompanyID, TravelType, TravelGrade, TravelClass, Currency, StartDate, EndDate, Route) VALUES ('*', 'DOM', 'TG', '*', 'IDR', '20000101', '99991231', 'JKT-BDG');
                  INSERT INTO PHRTVTOACCOM (CompanyID, TravelType, TravelGrade, TravelClass, Currency, StartDate, EndDate, Amount) VALUES ('C1', '*', '*', 'TC', 'IDR', '20000101', '99991231', 500), ('C1', '*', '*', 'TC', 'USD', '20000101', '99991231', 40)");
        }

        [Fact]
        public void TravelEntitlementsFollowTheEmployeesCompanyGradeAndClass()
        {
            string employee = "E1," + Today + ",DOM";

            // K2 comes from the all-wildcard row, so it is listed alongside K1; the order is not
            // fixed, hence OrderBy.
            Assert.Equal(new[] { "K1", "K2" }, Column(LoadDataSet.Instance.PDSTVCOSTTYPE(employee), "CostType").OrderBy(c => c));
            Assert.Equal(new[] { "IDR", "USD" }, Column(LoadDataSet.Instance.PDSTVCOSTCURR(employee), "Currency").OrderBy(c => c));
            Assert.Equal(new[] { "100" }, Column(LoadDataSet.Instance.PDSTVCOSTRATE(employee + ",IDR,K1"), "Amount"));
            Assert.Equal(new[] { "W1" }, Column(LoadDataSet.Instance.PDSTVCOSTNUMBER("K1"), "Wagetype"));
            // The default type comes from PHRTVTOEMP: any company with class PC maps to DOM. The
            // C1 row is for class PX, so INT does not apply.
            Assert.Equal(new[] { "DOM" }, Column(LoadDataSet.Instance.PDSTVDEFAULT(employee), "TravelType"));
            Assert.Equal(new[] { "JKT-BDG" }, Column(LoadDataSet.Instance.PDSTVTOROUTE(employee + ",IDR"), "Route"));
            // Both accommodation rows match E1, but only the IDR one matches the requested
            // currency.
            Assert.Equal(new[] { "500" }, Column(LoadDataSet.Instance.PDSTVTOACCOM(employee + ",IDR"), "Amount"));
            Assert.Equal(new[] { "G3" }, Column(LoadDataSet.Instance.GetEmployeeGradeClass(employee), "PayrollGrade"));
        }

        [Fact]
        public void AnEmployeeWithoutATravelGradeOnTheDateHasNoEntitlements()
        {
            // E9 has no rows of its own, and every lookup is expected to return nothing even
            // though wildcard rate rows exist.
            string employee = "E9," + Today + ",DOM";

            Assert.Empty(LoadDataSet.Instance.PDSTVDEFAULT(employee));
            Assert.Empty(LoadDataSet.Instance.PDSTVTOROUTE(employee + ",IDR"));
            Assert.Empty(LoadDataSet.Instance.PDSTVTOACCOM(employee + ",IDR"));
            Assert.Empty(LoadDataSet.Instance.PDSTVCOSTTYPE(employee));
        }
    }
}
