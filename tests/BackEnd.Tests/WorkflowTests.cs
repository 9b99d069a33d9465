/*
 * Tests the workflow outbox and archive lookups. Both resolve the user from a session token and
 * use ResultType to choose between requests the user raised (1) and requests the user approves
 * (2). The constructor seeds five requests: E1's open requests 1 and 2 and finished request 4, and
 * E2's open request 3 and finished request 5.
 */
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class WorkflowTests : DatabaseTest
    {
        public WorkflowTests()
        {
            // E1 currently holds position P1, since the P0 row has ended. Request 3 has an open
            // task awaiting approval by position P1. Request 5 has a closed task approved by E1
            // through its employee ID.
            Run(@"INSERT INTO SUSERSESSION (Token, UserName) VALUES ('tok', 'ann');
                  INSERT INTO SUSERGENERALDATA (UserName, EmployeeID) VALUES ('ann', 'E1');
                  INSERT INTO PHRPA0001 (EmployeeID, StartDate, EndDate, FullName) VALUES ('E1', '20000101', '99991231', 'Ann'), ('E2', '20000101', '99991231', 'Budi');
                  INSERT INTO PHRPA0002 (EmployeeID, StartDate, EndDate, Position) VALUES ('E1', '20000101', '99991231', 'P1'), ('E1', '20000101', '20001231', 'P0');
                  INSERT INTO PCMWFDEFBIZPROC (BizProcessID, BizProcessName, Active) VALUES ('BP1', 'Leave', '1'), ('BP2', 'Claim', '1');
                  INSERT INTO PCMWFRUNMAIN (RegID, CreateDate, BizProcID, EmpIDCreate, EmpIDAs, WorkflowStatus, Subject) VALUES
                    (1, '20261201080000', 'BP1', 'E1', 'E1', 'U', 'own open'), (2, '20261202080000', 'BP2', 'E1', 'E1', 'U', 'own open claim'),
                    (3, '20261203080000', 'BP1', 'E2', 'E2', 'U', 'to approve'), (4, '20261204080000', 'BP1', 'E1', 'E1', 'F', 'own done'),
                    (5, '20261205080000', 'BP1', 'E2', 'E2', 'F', 'approved');
                  INSERT INTO PCMWFRUNBIZDATA (RegID, BizProcessID) VALUES (1, 'BP1'), (2, 'BP2'), (3, 'BP1'), (4, 'BP1'), (5, 'BP1');
                  INSERT INTO PCMWFRUNTASK (RegID, Sequence, TaskStatus) VALUES (3, 1, 'O'), (5, 1, 'C');
                  INSERT INTO PCMWFRUNAPPR (RegID, Sequence, EmployeeID, Position) VALUES (3, 1, '', 'P1'), (5, 1, 'E1', '')");
        }

        [Fact]
        public void OutboxAndArchiveListTheUsersOwnAndApproverRequests()
        {
            var own = LoadDataSet.Instance.PDSWFOUTBOX0002("Token[=]tok,ResultType[=]1");
            // E1's open requests come newest first by creation date, each with its process name
            // and an ID - name requester label.
            Assert.Equal(new[] { "2", "1" }, Column(own, "RegID"));
            Assert.Equal(new[] { "Claim", "Leave" }, Column(own, "BizProcessName"));
            Assert.Equal("E1 - Ann", own[1]["RequesterIDName"]);

            Assert.Equal(new[] { "1" }, Column(LoadDataSet.Instance.PDSWFOUTBOX0002("Token[=]tok,ResultType[=]1,BizProcID[=]BP1"), "RegID"));
            // ResultType 2 finds request 3 through E1's current position, not through its employee
            // ID.
            Assert.Equal(new[] { "3" }, Column(LoadDataSet.Instance.PDSWFOUTBOX0002("Token[=]tok,ResultType[=]2"), "RegID"));
            // Pair order in the argument does not matter. The archive returns E1's finished
            // request for 1 and the request E1 approved for 2.
            Assert.Equal(new[] { "4" }, Column(LoadDataSet.Instance.PDSWFARCHIVE0002("ResultType[=]1,Token[=]tok"), "RegID"));
            Assert.Equal(new[] { "5" }, Column(LoadDataSet.Instance.PDSWFARCHIVE0002("Token[=]tok,ResultType[=]2"), "RegID"));
        }

        [Fact]
        public void WithoutATokenThereAreNoRequests()
        {
            // A missing or empty token identifies no user, so both lookups return no rows rather
            // than every request.
            Assert.Empty(LoadDataSet.Instance.PDSWFOUTBOX0002("ResultType[=]1"));
            Assert.Empty(LoadDataSet.Instance.PDSWFARCHIVE0002("ResultType[=]1,Token[=]"));
        }
    }
}
