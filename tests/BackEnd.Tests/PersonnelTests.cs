/*
 * Exercises personnel lookups over seeded employee, organisation and role tables, the two-step
 * employee deletion, and date-bounded movement lookups. Each test seeds rows through Run, then
 * calls a LoadDataSet.Instance method with one string argument and compares a single result
 * column, taken with Column, against the expected values. That argument is either comma-separated
 * positional values or Field[=]Value pairs. Deletion is checked through the preview rows the call
 * returns and again by querying the tables afterwards.
 */
using System;
using System.Linq;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class PersonnelTests : DatabaseTest
    {
        public PersonnelTests()
        {
            // S1 is seeded as an employee so that others can report to it. In the recap table E1
            // is a head whose direct supervisor is S1, and E2's direct supervisor is E1. Only
            // position P1 gets a description.
            Run(@"INSERT INTO PHRPA0001 (EmployeeID, StartDate, EndDate, FullName, BirthDate, IDCard) VALUES
                    ('S1', '20000101', '99991231', 'Sari', '19800101', 'ID0'), ('E1', '20000101', '99991231', 'Ann', '19900315', 'ID1'), ('E2', '20000101', '99991231', 'Budi', '19851201', 'ID2');
                  INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, CompanyID, EmployeeStatus, Position, Organization) VALUES
                    ('S1', '20000101', '99991231', 'C1', '01', 'P0', 'O1'), ('E1', '20000101', '99991231', 'C1', '01', 'P1', 'O1'), ('E2', '20000101', '99991231', 'C1', '01', 'P2', 'O2');
                  INSERT INTO PCMEPCOMPID (CompanyID, CompanyDescription) VALUES ('C1', 'Head office');
                  INSERT INTO PCMEPEMPSTAT (EmployeeStatus, EmployeeStatusDescription) VALUES ('01', 'Active');
                  INSERT INTO PHROM0001 (ObjectClass, ObjectID, StartDate, EndDate, ObjectDescription) VALUES ('P', 'P1', '20000101', '99991231', 'Analyst');
                  INSERT INTO PCMEPOMRECAP (EmployeeID, FullName, isHead, DirectSupervisor1) VALUES ('E1', 'Ann', '1', 'S1'), ('E2', 'Budi', '0', 'E1')");
        }

        [Fact]
        public void PersonnelLookupsFindStaffPeopleAndTables()
        {
            // S1 is the direct supervisor of E1 alone, yet both E1 and E2 are expected. The result
            // order is not fixed, hence OrderBy.
            Assert.Equal(new[] { "E1", "E2" }, Column(LoadDataSet.Instance.PDSPALOOKUPSTAFF("EmployeeID[=]S1"), "EmployeeID").OrderBy(e => e));
            Assert.Equal(new[] { "E1", "E2" }, Column(LoadDataSet.Instance.PDSAUTHEMPMOV("EmpID[=]S1"), "LOOKEmployeeID").OrderBy(e => e));
            // A second Field[=]Value pair narrows the same lookup to the one matching employee.
            Assert.Equal(new[] { "E2" }, Column(LoadDataSet.Instance.PDSAUTHEMPMOV("EmpID[=]S1,LOOKEmployeeID[=]E2"), "LOOKEmployeeID"));
            Assert.Equal(new[] { "Ann" }, Column(LoadDataSet.Instance.PDSPAMD1("EmployeeID[=]E1"), "Name"));
            // The employee wizard finds E1 by birth date and ID card and returns the description
            // of status code 01 rather than the code.
            Assert.Equal(new[] { "Active" }, Column(LoadDataSet.Instance.PDSPAEMPIDCARD("WizardFunction[=]EMPI,BirthDate[=]19900315,IDCard[=]ID1"), "Status"));
            // Adds applicant A1 with the same birth date and ID card as E1, so the applicant
            // wizard is expected to return one applicant row followed by one employee row.
            Run(@"INSERT INTO PHRRC0001 (EmployeeID, BirthDate, IDCard) VALUES ('A1', '19900315', 'ID1');
                  INSERT INTO PHRRC0002 (EmployeeID, StartDate, EndDate, CompanyID) VALUES ('A1', '20000101', '99991231', 'C1')");
            Assert.Equal(new[] { "Applicant", "Employee" }, Column(LoadDataSet.Instance.PDSPAEMPIDCARD("WizardFunction[=]APPI,BirthDate[=]19900315,IDCard[=]ID1"), "Type"));

            // The alias COMPANY is linked through data source DS1 to PCMEPCOMPID. CompanyID is
            // flagged as the value field and CompanyDescription as the display field. The lookup
            // is expected to match C1 on the former and return the latter under the column name
            // given as the third argument.
            Run(@"INSERT INTO SDATATABLE (TableName, StoreTable) VALUES ('COMPANY', 'DS1'); INSERT INTO SDATASOURCE (DataSourceName, TableName) VALUES ('DS1', 'PCMEPCOMPID');
                  INSERT INTO SDATATABLEFIELD (TableName, FieldName, ValueField, DisplayValue) VALUES ('PCMEPCOMPID', 'CompanyID', '1', '0'), ('PCMEPCOMPID', 'CompanyDescription', '0', '1')");
            Assert.Equal(new[] { "Head office" }, Column(LoadDataSet.Instance.PDSCMTABLE("COMPANY,C1,Company"), "Company"));
            // An unknown key gives no rows at all, not a row with an empty display value.
            Assert.Empty(LoadDataSet.Instance.PDSCMTABLE("COMPANY,C9,Company"));
        }

        [Fact]
        public void OrganisationLookupsFindHeadsColoursAndRoles()
        {
            // O1 is linked to positions P1 and P9. The UPDATE marks every PHROM0001 row present at
            // that point as head, P1 included. P9 is inserted afterwards as a non-head, so only P1
            // should be found.
            Run(@"INSERT INTO PHROM0002 (ObjectClass, ObjectID, StartDate, EndDate, RelationshipClass, RelationshipSubClass, RelationshipObject) VALUES
                    ('O', 'O1', '20000101', '99991231', 'P', 'O002', 'P1'), ('O', 'O1', '20000101', '99991231', 'P', 'O002', 'P9');
                  UPDATE PHROM0001 SET PositionHead = '1';
                  INSERT INTO PHROM0001 (ObjectClass, ObjectID, StartDate, EndDate, PositionHead) VALUES ('P', 'P9', '20000101', '99991231', '0');
                  INSERT INTO PHROMORGLVL (OrganizationLevel, OrganizationLevelDesc) VALUES ('1', 'Board'), ('2', 'Division');
                  INSERT INTO PHROMCHARTCOLOR (Template, OrganizationLevel, Color) VALUES ('T1', '2', 'blue'), ('T1', '1', 'red'), ('T2', '1', 'green');
                  INSERT INTO SUSERROLE (UserName, RoleId) VALUES ('ann', 'R1');
                  INSERT INTO PCUSTROLE (Menu, RoleId) VALUES ('M1', 'R1'), ('M1', 'R2'), ('M2', 'R1')");

            Assert.Equal(new[] { "P1" }, Column(LoadDataSet.Instance.PHROMCEKHEAD("O1," + Today), "ObjectID"));
            // Only template T1's colours are returned, ordered by organisation level (1 then 2),
            // not by insertion order.
            Assert.Equal(new[] { "red", "blue" }, Column(LoadDataSet.Instance.PDSOMCHARTCOLOR("T1"), "Color"));
            // Menu M1 allows roles R1 and R2, but the user holds only R1, so R1 is the only role
            // returned.
            Assert.Equal(new[] { "R1" }, Column(LoadDataSet.Instance.PDSCUSTROLE("M1,ann"), "RoleId"));
        }

        [Fact]
        public void BirthdaysOfTheMonthWithTheirAge()
        {
            // Only E1 has a birthday in month 3; the filter is on the month alone.
            var birthdays = LoadDataSet.Instance.GetEmployeeBirthDays("Month[=]3").ToList();

            Assert.Equal(new[] { "E1 - Ann" }, Column(birthdays, "Employee"));
            // The expected age is the current year minus the birth year, as a long, whatever the
            // day of the year.
            Assert.Equal((long)(DateTime.Now.Year - 1990), birthdays[0]["Umur"]);
            // Position is the PHROM0001 description of E1's position P1, not the code.
            Assert.Equal("Analyst", birthdays[0]["Position"]);
        }
    }

    /// <summary>
    /// PDSPA0020 takes an employee ID and a flag: 0 only lists what would be deleted, 1 deletes.
    /// </summary>
    public class EmployeeDeletionTests : DatabaseTest
    {
        public EmployeeDeletionTests()
        {
            // Two tables are listed in the module labels, PHRPA0001 in two languages. The preview
            // expects one row per table, not one per label. PHROM0002 holds E1 both as an object
            // and as a related object.
            Run(@"INSERT INTO PCMEPMDLIST (TableName, LabelName, Language, ModuleType) VALUES
                    ('PHRPA0001', 'Personal data', 'EN', 'PA'), ('PHRPA0015', 'Payroll status', 'EN', 'PA'), ('PHRPA0001', 'Data pribadi', 'ID', 'PA');
                  INSERT INTO PHRPA0001 (EmployeeID, FullName) VALUES ('E1', 'Ann'), ('E2', 'Budi');
                  INSERT INTO PHRPA0015 (EmployeeID) VALUES ('E1'), ('E1'), ('E2');
                  INSERT INTO PHROM0002 (ObjectClass, ObjectID, RelationshipClass, RelationshipObject) VALUES ('E', 'E1', 'P', 'P1'), ('P', 'P1', 'E', 'E1'), ('P', 'P2', 'E', 'E2')");
        }

        [Fact]
        public void EmployeeDataIsListedThenDeleted()
        {
            var preview = LoadDataSet.Instance.PDSPA0020("E1,0");
            // Record counts E1's rows per table, one and two here, with the word pluralised to
            // match.
            Assert.Equal(new[] { "1 Record", "2 Records" }, Column(preview, "Record"));
            Assert.Equal(new[] { "Will be Deleted", "Will be Deleted" }, Column(preview, "Status"));
            // Previewing must leave E1's rows in place.
            Assert.Equal(2, Query("SELECT * FROM PHRPA0015 WHERE EmployeeID = 'E1'").Count);

            Assert.Equal(new[] { "Deleted", "Deleted" }, Column(LoadDataSet.Instance.PDSPA0020("E1,1"), "Status"));
            Assert.Equal(new[] { "E2" }, Column(Query("SELECT EmployeeID FROM PHRPA0001 UNION ALL SELECT EmployeeID FROM PHRPA0015"), "EmployeeID").Distinct());
            // E1's rows are gone from PHROM0002 on both sides of the relationship, leaving only
            // P2's link to E2.
            Assert.Equal(new[] { "E2" }, Column(Query("SELECT RelationshipObject FROM PHROM0002"), "RelationshipObject"));

            // PDSPAWIZDEL takes just an employee ID; afterwards no payroll-status rows remain.
            LoadDataSet.Instance.PDSPAWIZDEL("E2");
            Assert.Empty(Query("SELECT * FROM PHRPA0015"));
        }

        [Fact]
        public void AnEmployeeWithPayrollResultsIsNotDeleted()
        {
            // A payroll-result row for E1 blocks deletion: the call returns no rows and E1's data
            // stays.
            Run("INSERT INTO PHRPYTR0300 (EmployeeID) VALUES ('E1')");

            Assert.Empty(LoadDataSet.Instance.PDSPA0020("E1,1"));
            Assert.Equal(2, Query("SELECT * FROM PHRPA0015 WHERE EmployeeID = 'E1'").Count);
        }
    }

    public class MovementTests : DatabaseTest
    {
        [Fact]
        public void MovementLookupsListWhatIsValidToday()
        {
            // Each lookup keeps only rows whose date range covers today. Reason 02 has ended, so
            // it drops out even though its type is H. Areas are filtered by company, offices by
            // area and grades by payroll class.
            Run(@"INSERT INTO PCMEPMOVR (MovementReason, StartDate, EndDate, MovementType) VALUES ('01', '20000101', '99991231', 'H'), ('02', '20000101', '20001231', 'H'), ('03', '20000101', '99991231', 'T');
                  INSERT INTO PCMEPEMPAREA (EmployeeArea, StartDate, EndDate, CompanyID) VALUES ('JKT', '20000101', '99991231', 'C1'), ('BDG', '20000101', '99991231', 'C2');
                  INSERT INTO PCMEPEMPOFF (EmployeeOffice, StartDate, EndDate, EmployeeArea) VALUES ('JKT1', '20000101', '99991231', 'JKT'), ('BDG1', '20000101', '99991231', 'BDG');
                  INSERT INTO PHRPYPGRAD (PayrollGrade, StartDate, EndDate, PayrollClass) VALUES ('G1', '20000101', '99991231', 'PC'), ('G2', '20000101', '99991231', 'PX')");

            Assert.Equal(new[] { "01" }, Column(LoadDataSet.Instance.PDSMOVREASON("H"), "MovementReason"));
            // An empty movement type lifts that filter, leaving every current reason regardless of
            // type.
            Assert.Equal(new[] { "01", "03" }, Column(LoadDataSet.Instance.PDSMOVREASON(""), "MovementReason"));
            Assert.Equal(new[] { "JKT" }, Column(LoadDataSet.Instance.PDSMOVEMPAREA("C1"), "EmployeeArea"));
            Assert.Equal(new[] { "BDG1" }, Column(LoadDataSet.Instance.PDSMOVEMPOFFICE("BDG"), "EmployeeOffice"));
            Assert.Equal(new[] { "G1" }, Column(LoadDataSet.Instance.PDSMOVEMPPYGRADE("PC"), "PayrollGrade"));
        }
    }
}
