/*
 * Seeds session tok for admin, whose ADM role holds menu USERGEN, and tok2 for clerk, whose CLK
 * role does not. It also adds three employees, a user already linked to E2, and the role, profile
 * and password pattern parameters for user type EMP. The tests then check user generation and the
 * authorization lookups.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class MassUserTests : DatabaseTest
    {
        public MassUserTests()
        {
            Run(@"INSERT INTO SUSERSESSION (Token, UserName) VALUES ('tok', 'admin'), ('tok2', 'clerk');
                  INSERT INTO SUSERROLE (UserName, RoleId) VALUES ('admin', 'ADM'), ('clerk', 'CLK');
                  INSERT INTO PCUSTROLE (Menu, RoleId) VALUES ('USERGEN', 'ADM');
                  INSERT INTO PCMEPCOMPID (CompanyID, CompanyDescription) VALUES ('C1', 'Head office');
                  INSERT INTO PHRPA0001 (EmployeeID, StartDate, EndDate, FullName) VALUES ('E1', '20000101', '99991231', 'Ann'), ('E2', '20000101', '99991231', 'Budi'), ('E3', '20000101', '99991231', 'Citra');
                  INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, CompanyID, EmployeeStatus) VALUES
                    ('E1', '20000101', '99991231', 'C1', '01'), ('E2', '20000101', '99991231', 'C1', '01'), ('E3', '20000101', '99991231', 'C2', '01');
                  INSERT INTO PHRPA0015 (EmployeeID) VALUES ('E1'), ('E2'), ('E3');
                  INSERT INTO SUSER (UserName, UserType) VALUES ('budi', 'EMP');
                  INSERT INTO SUSERGENERALDATA (UserName, EmployeeID) VALUES ('budi', 'E2');
                  INSERT INTO PCMEPGENPARAM (Parameter, Value1, Value2) VALUES
                    ('PCMEPUSERGENERATE_ROLEID', 'EMP', 'R1'), ('PCMEPUSERGENERATE_ROLEID', 'EMP', 'R9'), ('PCMEPUSERGENERATE_PROFILEID', 'EMP', 'PF1');
                  INSERT INTO PCUSTROLEID (RoleID) VALUES ('R1');
                  INSERT INTO PCUSTPROFILEID (ProfileID) VALUES ('PF1');
                  INSERT INTO PCMEPPASSPATT (PasswordPattern, QueryString) VALUES ('0003', 'SELECT ''pw-'' + @EmployeeID AS Password')");
        }

        [Fact]
        public void UsersAreGeneratedForVisibleEmployeesWithoutOne()
        {
            // In these tests the argument fields vary as password pattern, company, password, user
            // type, authorization object and token; E2 is already a user and E3 is not authorized,
            // so only E1 remains.
            var user = LoadDataSet.Instance.PDSGENERATEMASSUSER("0002,,secret,EMP,USERGEN,tok").Single();
            // The name is the employee ID plus the user type, and of roles R1 and R9 set for EMP
            // only R1, the one in PCUSTROLEID, is expected.
            Assert.Equal(new object[] { "E1", "E1EMP", "secret", "R1", "PF1", "admin" },
                new[] { user["EmployeeID"], user["UserName"], user["Password"], user["Roles"], user["Profile"], user["ChangeBy"] });

            // This variant is expected to use the bare employee ID as the user name.
            Assert.Equal(new[] { "E1" }, Column(LoadDataSet.Instance.PDSGENERATEMASSUSERNOUSERTYPE("0003,C1,,EMP,USERGEN,tok"), "UserName"));
            // Pattern 0003 takes the password from its stored query, giving pw- plus the employee
            // ID.
            Assert.Equal(new[] { "pw-E1" }, Column(LoadDataSet.Instance.PDSGENERATEMASSUSERNOUSERTYPEOLD("0003,,,EMP,USERGEN,tok"), "Password"));
            // Pattern 0001 is checked only for an eight-character length.
            Assert.Equal(8, LoadDataSet.Instance.PDSGENERATEMASSUSER("0001,,,EMP,USERGEN,tok").Single()["Password"].ToString().Length);
            // The clerk's role holds no USERGEN grant, so nothing is generated.
            Assert.Empty(LoadDataSet.Instance.PDSGENERATEMASSUSER("0002,,secret,EMP,USERGEN,tok2"));
        }

        [Fact]
        public void AnEmployeeWhoseUserNameIsTakenGetsNoNewUser()
        {
            // E1 is the name this variant would create, so the clash blocks E1.
            Run("INSERT INTO SUSER (UserName, UserType) VALUES ('E1', 'EMP')");

            Assert.Empty(LoadDataSet.Instance.PDSGENERATEMASSUSERNOUSERTYPE("0003,C1,,EMP,USERGEN,tok"));
        }

        [Fact]
        public void AuthorizationNeedsARoleGrantedTheAuthorizationObject()
        {
            // The employees come back as one row holding a quoted, comma-separated list with a
            // trailing separator, and E3 is not in it.
            Assert.Equal("'E1', 'E2', ", new AuthObject().ListEmpIDAuth("USERGEN", "tok").Single()["EmployeeID"]);
            Assert.Equal(new[] { "Head office" }, GetData.Instance.GetStoreAuth("PCMEPCOMPID", "CompanyID[=]C1", "USERGEN", "tok").Select(c => c["CompanyDescription"]));
            Assert.Empty(GetData.Instance.GetStoreAuth("PCMEPCOMPID", "CompanyID[=]C2", "USERGEN", "tok"));

            // An ungranted role, an unknown token and an object no role holds each give no rows.
            Assert.Empty(new AuthObject().ListEmpIDAuth("USERGEN", "tok2"));
            Assert.Empty(GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", "USERGEN", "unknown"));
            Assert.Empty(GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", "OTHER", "tok"));
        }
    }
}
