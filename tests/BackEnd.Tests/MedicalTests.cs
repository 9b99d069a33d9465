/*
 * Checks the medical benefit lookups and the claim status report of LoadDataSet. The seeded data
 * has two C1 employees with payroll grade G3, E1 male and E2 female, and treatment rows whose
 * company and payroll columns are either asterisks or name C2. It also has a gender check config
 * with parameters naming T9 and M.
 */
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class MedicalTests : DatabaseTest
    {
        public MedicalTests()
        {
            Run(@"INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, CompanyID, EmployeeStatus) VALUES ('E1', '20000101', '99991231', 'C1', '01'), ('E2', '20000101', '99991231', 'C1', '01');
                  INSERT INTO PHRPA0003 (EmployeeID, StartDate, EndDate, PayrollType, PayrollArea, PayrollClass, PayrollGrade) VALUES
                    ('E1', '20000101', '99991231', 'PT', 'PA', 'PC', 'G3'), ('E2', '20000101', '99991231', 'PT', 'PA', 'PC', 'G3');
                  INSERT INTO PHRPA0001 (EmployeeID, StartDate, EndDate, Gender) VALUES ('E1', '20000101', '99991231', 'M'), ('E2', '20000101', '99991231', 'F');
                  INSERT INTO PHRBNMEDTREATPLAF (CompanyID, PayArea, PayType, PayClass, PayGrade, TreatmentType, MedicalFamily, StartDate, EndDate) VALUES
                    ('*', '*', '*', '*', 'G3', 'T1', 'F1', '20000101', '99991231'), ('C2', '*', '*', '*', '*', 'T2', 'F2', '20000101', '99991231');
                  INSERT INTO PHRBNMEDTREATTYP (TreatmentType, StartDate, EndDate, TreatmentTypeDesc, ClaimType) VALUES
                    ('T1', '20000101', '99991231', 'Outpatient', 'CL'), ('T2', '20000101', '99991231', 'Dental', 'CL'), ('T9', '20000101', '99991231', 'Childbirth', 'CL');
                  INSERT INTO PHRBNMEDFAMCAT (MedicalFamily, StartDate, EndDate, MedicalFamilyDescription) VALUES ('F1', '20000101', '99991231', 'Self'), ('F2', '20000101', '99991231', 'Spouse');
                  INSERT INTO PHRBNMEDTREATCOVER (CompanyID, PayArea, PayType, PayClass, PayGrade, TreatmentType, MedicalFamily, CostType) VALUES
                    ('*', '*', '*', '*', '*', 'T1', 'F1', 'K1'), ('*', '*', '*', '*', '*', 'T9', 'F1', 'K1'), ('C2', '*', '*', '*', '*', 'T2', 'F2', 'K2');
                  INSERT INTO PHRBNMEDCOSTYP (CostType, StartDate, EndDate, CostTypeDesc) VALUES ('K1', '20000101', '99991231', 'Doctor'), ('K2', '20000101', '99991231', 'Drugs');
                  INSERT INTO PCMEPAPPCONFIG (ConfigName, Value, Active) VALUES ('MEDCEKGENDER', 'True', '1');
                  INSERT INTO PCMEPGENPARAM (Parameter, StartDate, EndDate, Value1) VALUES
                    ('BNTREATMELAHIRKAN', '20000101', '99991231', 'T9'), ('BNGENDERMELAHIRKAN', '20000101', '99991231', 'M')");
        }

        [Fact]
        public void MedicalLookupsFollowTheEmployeesPayrollProfile()
        {
            // Only T1 is expected: its PHRBNMEDTREATPLAF row has asterisks apart from grade G3,
            // which E1 holds, while T2's row names C2 and T9 has none.
            Assert.Equal(new[] { "T1" }, Column(LoadDataSet.Instance.PDSBNMEDTREATTYP("E1," + Today), "TreatmentType"));
            // Each later lookup adds the treatment and family chosen before, and each step is
            // expected to give F1 or K1.
            Assert.Equal(new[] { "F1" }, Column(LoadDataSet.Instance.PDSBNMEDFAMCAT("E1," + Today + ",T1"), "MedicalFamily"));
            Assert.Equal(new[] { "F1" }, Column(LoadDataSet.Instance.PDSBNMEDFAMCATCLAIM("E1," + Today + ",T1"), "MedicalFamily"));
            Assert.Equal(new[] { "K1" }, Column(LoadDataSet.Instance.PDSBNMEDCOSTYPCLAIM("E1," + Today + ",T1,F1"), "CostType"));
            Assert.Equal(new[] { "K1" }, Column(LoadDataSet.Instance.PDSBNMEDTREATCOVER("E1," + Today + ",T1,F1"), "CostType"));
            // This lookup filters only on TreatmentType, with no employee, so K2 from the C2 rows
            // is returned.
            Assert.Equal(new[] { "K2" }, Column(LoadDataSet.Instance.PDSBNMEDCOSTYP("TreatmentType[=]T2"), "CostType"));
        }

        [Fact]
        public void ChildbirthTreatmentIsDroppedForTheExcludedGenderOnly()
        {
            // With MEDCEKGENDER set to True and BNGENDERMELAHIRKAN naming M, male E1 loses T9, the
            // treatment named by BNTREATMELAHIRKAN.
            Assert.Equal(new[] { "T1" }, Column(LoadDataSet.Instance.PDSBNMEDTREATTYPCLAIM("E1," + Today + ",CL"), "TreatmentType"));
            // Female E2 keeps T9 although it has no PHRBNMEDTREATPLAF row.
            Assert.Equal(new[] { "T1", "T9" }, Column(LoadDataSet.Instance.PDSBNMEDTREATTYPCLAIM("E2," + Today + ",CL"), "TreatmentType"));

            // A value of 1 instead of True is expected to turn the gender check off.
            Run("UPDATE PCMEPAPPCONFIG SET Value = '1'");
            Assert.Equal(new[] { "T1", "T9" }, Column(LoadDataSet.Instance.PDSBNMEDTREATTYPCLAIM("E1," + Today + ",CL"), "TreatmentType"));
        }

        [Fact]
        public void ClaimStatusReportSelectsClaimsByStatusCompanyAndEmployeeRange()
        {
            // E2 moves to C2. E1's claims are sequence 1, dated earlier than the start dates used
            // below, sequence 2 in range with status 01, and sequence 3 with status 02.
            Run(@"UPDATE PHRPA0002 SET CompanyID = 'C2' WHERE EmployeeID = 'E2';
                  INSERT INTO PHRPA0042 (EmployeeID, StartDate, EndDate, HeaderSequence, ClaimStatus, ClaimType, TreatmentType) VALUES
                    ('E1', '20250101', '20251231', '1', '01', 'CL', 'T1'), ('E1', '20260301', '20260301', '2', '01', 'CL', 'T1'),
                    ('E1', '20260401', '20260401', '3', '02', 'CL', 'T1'), ('E2', '20260301', '20260301', '1', '01', 'CL', 'T2')");

            // Fields one to four are start, end, status and company, and together they leave only
            // E1's sequence 2.
            Assert.Equal(new[] { "2" }, Column(LoadDataSet.Instance.PDSBNMEDCLAIMSTATUSRESULT("20260101,20261231,01,C1,,,,,,,"), "HeaderSequence"));
            // An empty end date and an empty upper employee bound leave both ranges open, so E2
            // follows E1.
            Assert.Equal(new[] { "E1", "E2" }, Column(LoadDataSet.Instance.PDSBNMEDCLAIMSTATUSRESULT("20260101,,01,,,E1,,,,,"), "EmployeeID"));
            // The sixth and seventh fields, both E2, keep out E1's sequence 1, which the end date
            // alone would let through.
            Assert.Equal(new[] { "E2" }, Column(LoadDataSet.Instance.PDSBNMEDCLAIMSTATUSRESULT(",20261231,01,,,E2,E2,,,,"), "EmployeeID"));
        }
    }
}
