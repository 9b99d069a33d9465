/*
 * Checks the fixed and variable compensation-calculation lookups and the monthly tax-file CSV. The
 * lookups take a comma-separated scenario, first employee, last employee and payroll period. The
 * CSV is expected to hold only its header line when given an empty argument.
 */
using System.Text;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class PayrollTests : DatabaseTest
    {
        public PayrollTests()
        {
            // Both tables get the same five rows. Three S1 employees share one period, E2 has an
            // extra row in an earlier period, and the S2 row must be dropped by the scenario
            // filter.
            Run(@"INSERT INTO PHRCMTRFIXEDCAL (Scenario, EmployeeID, PayrollDate, Amount) VALUES
                    ('S1', 'E1', '202612', 100), ('S1', 'E2', '202612', 200), ('S1', 'E3', '202612', 300), ('S1', 'E2', '202611', 150), ('S2', 'E2', '202612', 900);
                  INSERT INTO PHRCMTRVARIABLECAL SELECT * FROM PHRCMTRFIXEDCAL");
        }

        [Fact]
        public void CompensationCalculationsAndTaxFileHeader()
        {
            Assert.Equal(new[] { "100", "200" }, Column(LoadDataSet.Instance.PDSCMTRFIXEDCAL("S1,E1,E2,202612"), "Amount"));
            Assert.Equal(new[] { "200", "300" }, Column(LoadDataSet.Instance.PDSCMTRVARIABLECAL("S1,E2,E3,202612"), "Amount"));
            Assert.Equal("Masa Pajak;Tahun Pajak;Pembetulan;NPWP;Nama;Kode Pajak;Jumlah Bruto;Jumlah PPh;Kode Negara" + System.Environment.NewLine,
                Encoding.UTF8.GetString(LoadDataSet.GetCSVFileSPTBulanan("")));
        }

        [Fact]
        public void OneEndOfTheEmployeeRangeSelectsThatEmployeeAlone()
        {
            // With only a first employee and no period, both of E2's S1 rows come back, while its
            // S2 row does not.
            Assert.Equal(new[] { "200", "150" }, Column(LoadDataSet.Instance.PDSCMTRFIXEDCAL("S1,E2,,"), "Amount"));
            Assert.Equal(new[] { "300" }, Column(LoadDataSet.Instance.PDSCMTRVARIABLECAL("S1,,E3,202612"), "Amount"));
            Assert.Equal(new[] { "100", "200", "300" }, Column(LoadDataSet.Instance.PDSCMTRVARIABLECAL("S1,,,202612"), "Amount"));
        }
    }
}
