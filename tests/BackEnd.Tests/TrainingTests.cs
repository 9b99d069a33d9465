/*
 * Covers training lookups that follow PHROM0002 relationships from training group to type to
 * event, plus booking and resource lookups and the e-learning exam flow. In the exam tests,
 * PDSELERCHECKANS records one answer per call. PDSPELERCALRES then scores the recorded answers
 * against each question's OptionAnswer and decides pass or fail against the minimum passing score
 * of 50. It also updates the question bank, timer, log and booking rows. The ELearningTests
 * constructor seeds two questions, a question bank for EV1, one finished and one open timer, and
 * log rows for EV1 and EV2.
 */
using System.Linq;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class TrainingTests : DatabaseTest
    {
        [Fact]
        public void TrainingLookupsListTypesEventsBookingsAndResources()
        {
            // EV1 and EV2 are both linked to DT1 and differ only in description and status. EV2
            // has status D, so only EV1 (status P) should be listed for DT1.
            Run(@"INSERT INTO PHROM0001 (ObjectClass, ObjectID, StartDate, EndDate, ObjectDescription) VALUES
                    ('DT', 'DT1', '20000101', '99991231', 'Safety'), ('DE', 'EV1', '20000101', '99991231', 'Safety 101'), ('DE', 'EV2', '20000101', '99991231', 'Draft event');
                  INSERT INTO PHROM0002 (ObjectClass, ObjectID, StartDate, EndDate, RelationshipDirectory, RelationshipClass, RelationshipObject) VALUES
                    ('DT', 'DT1', '20000101', '99991231', 'B', 'DG', 'DG1'), ('DE', 'EV1', '20000101', '99991231', 'B', 'DT', 'DT1'), ('DE', 'EV2', '20000101', '99991231', 'B', 'DT', 'DT1');
                  INSERT INTO PHROM0035 (ObjectClass, ObjectID, StartDate, EndDate, Status) VALUES ('DE', 'EV1', '20000101', '99991231', 'P'), ('DE', 'EV2', '20000101', '99991231', 'D');
                  INSERT INTO PHROM0028 (ObjectClass, ObjectID, StartDate, EndDate, DeliveryMethod) VALUES ('DT', 'DT1', '20000101', '99991231', '0002');
                  INSERT INTO PHROM0036 (EmployeeID, ObjectClass, ObjectID, StartDate, EndDate, BookingStatus) VALUES ('E1', 'DE', 'EV1', '20000101', '99991231', 'B'), ('E2', 'DE', 'EV2', '20000101', '99991231', 'B');
                  INSERT INTO PHRTRRES (ResourceID, StartDate, EndDate, ResourceName) VALUES ('R1', '20000101', '99991231', 'Budi'), ('R2', '20000101', '99991231', 'Sari');
                  INSERT INTO PHROM0034 (ObjectClass, ObjectID, StartDate, EndDate, Instructor) VALUES ('DE', 'EV1', '20000101', '99991231', 'R2')");

            Assert.Equal(new[] { "DT1" }, Column(LoadDataSet.Instance.CPDSTRNTYPE("DG1"), "ObjectId"));
            Assert.Equal(new[] { "EV1" }, Column(LoadDataSet.Instance.CPDSTRNEVENT("DT1"), "ObjectId"));
            // The booking row joins the type and event descriptions, the event's status and the
            // type's delivery method.
            var booking = LoadDataSet.Instance.PDSTR0001("EmployeeID[=]E1").Single();
            Assert.Equal(new object[] { "Safety", "Safety 101", "P", "0002" }, new[] { booking["TrainingType"], booking["TrainingEvent"], booking["Status"], booking["DeliveryMethod"] });
            // PDSTRRES is filtered by event EV1 under the field name ResourceID and returns the
            // name of its instructor R2. PHRTRRES looks up resource R1 directly.
            Assert.Equal(new[] { "Sari" }, Column(LoadDataSet.Instance.PDSTRRES("ResourceID[=]EV1"), "ResourceName"));
            Assert.Equal(new[] { "Budi" }, Column(LoadDataSet.Instance.PHRTRRES("ResourceID[=]R1"), "ResourceName"));
        }
    }

    public class ELearningTests : DatabaseTest
    {
        /// <summary>
        /// LasSeq 3 is the value the EV1 log row's LastSequence should take after scoring.
        /// </summary>
        private const string Exam = "CreateBy[=]ann,Course[=]C1,DT[=]DT1,TrainingEvent[=]EV1,StartExam[=]20261214080000,LasSeq[=]3";

        public ELearningTests()
        {
            Run(@"INSERT INTO SUSERGENERALDATA (UserName, EmployeeID) VALUES ('ann', 'E1');
                  INSERT INTO PHROM0042 (ObjectClass, ObjectID, StartDate, EndDate, Course, Sequence, OptionAnswer, TestType) VALUES
                    ('Q', 'Q1', '20000101', '99991231', 'C1', '1', 'B', ''), ('Q', 'Q2', '20000101', '99991231', 'C1', '2', 'A', ''),
                    ('DT', 'DT1', '20000101', '99991231', 'C1', '', '', 'POST');
                  INSERT INTO PHRTRQUESBANK (TrainingEvent, ObjectClass, ObjectID, Course, Sequence) VALUES ('EV1', 'Q', 'Q1', 'C1', '1'), ('EV1', 'Q', 'Q2', 'C1', '2');
                  INSERT INTO PHRTRTIMER (ID, EmployeeID, CourseType, Course, Status) VALUES ('T1', 'E1', 'E', 'C1', 'F'), ('T2', 'E1', 'E', 'C1', 'S');
                  INSERT INTO PHRELERLOG (EmployeeID, TrainingType, TrainingEvent, LastSequence) VALUES ('E1', 'DT1', 'EV1', '1'), ('E1', 'DT1', 'EV2', '1');
                  INSERT INTO PHROM0036 (EmployeeID, ObjectClass, ObjectID, StartDate, EndDate, Status) VALUES ('E1', 'DE', 'EV1', '20000101', '99991231', '');
                  INSERT INTO PCMEPGENPARAM (Parameter, Value1, Value2) VALUES ('ELERTESTTYPE', 'PRE', 'POST');
                  INSERT INTO PHROM0041 (ObjectClass, ObjectID, StartDate, EndDate, Course, MinimumPassingScore) VALUES ('DT', 'DT1', '20000101', '99991231', 'C1', 50)");
        }

        [Fact]
        public void AnswersAreScoredAndTheExamResultIsRecorded()
        {
            // The first three values are the chosen option, sequence and question. Q1 is answered
            // B, which matches its OptionAnswer; Q2 is answered C against A.
            LoadDataSet.Instance.PDSELERCHECKANS("B,1,Q1,Q,C1,2,ann,EV1");
            LoadDataSet.Instance.PDSELERCHECKANS("C,2,Q2,Q,C1,2,ann,EV1");

            // One correct answer out of two gives 50, which meets the minimum of 50, so the exam
            // is passed.
            var result = LoadDataSet.Instance.PDSPELERCALRES(Exam).Single();

            Assert.Equal(50m, result["NilaiUjian"]);
            Assert.Equal("Pass", result["HasiliUjian"]);
            // Scoring empties the question bank, finishes the open timer T2 and stores the score
            // on it, and sets only the EV1 log row to 3. It also sets the booking status to 01 for
            // a pass.
            Assert.Empty(Query("SELECT * FROM PHRTRQUESBANK"));
            Assert.Equal(new[] { "F", "F" }, Column(Query("SELECT Status FROM PHRTRTIMER ORDER BY ID"), "Status"));
            Assert.Equal(new[] { "50" }, Column(Query("SELECT Score FROM PHRTRTIMER WHERE ID = 'T2'"), "Score"));
            Assert.Equal(new[] { "3", "1" }, Column(Query("SELECT LastSequence FROM PHRELERLOG ORDER BY TrainingEvent"), "LastSequence"));
            Assert.Equal(new[] { "01" }, Column(Query("SELECT Status FROM PHROM0036"), "Status"));
        }

        [Fact]
        public void AScoreUnderThePassMarkFails()
        {
            // Only Q1 is answered, and wrongly: 0 of 2 gives 0, below 50, and the booking status
            // becomes 02.
            LoadDataSet.Instance.PDSELERCHECKANS("A,1,Q1,Q,C1,2,ann,EV1");

            var result = LoadDataSet.Instance.PDSPELERCALRES(Exam).Single();

            Assert.Equal(0m, result["NilaiUjian"]);
            Assert.Equal("Failed", result["HasiliUjian"]);
            Assert.Equal(new[] { "02" }, Column(Query("SELECT Status FROM PHROM0036"), "Status"));
        }

        [Fact]
        public void AnExamWithoutAnOpenTimerIsStillRecorded()
        {
            // With both timers already finished there is none to close. One correct answer of two
            // still reaches 50, and the result and booking status are written anyway.
            Run("UPDATE PHRTRTIMER SET Status = 'F'");
            LoadDataSet.Instance.PDSELERCHECKANS("B,1,Q1,Q,C1,2,ann,EV1");

            Assert.Equal("Pass", LoadDataSet.Instance.PDSPELERCALRES(Exam).Single()["HasiliUjian"]);
            Assert.Equal(new[] { "01" }, Column(Query("SELECT Status FROM PHROM0036"), "Status"));
        }
    }
}
