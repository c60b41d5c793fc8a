/*
 * Reads and writes quiz questions, pending test scores, competition ranks and learning-progress
 * figures in a SQLite database, each method opening its own connection from ConnectionString2 and
 * closing it in a finally block. Values are bound through the shared AddParameter helper, except
 * in queries built only from table-name fields and fixed text. Writes run inside a transaction
 * that is committed on success and rolled back from the catch. Errors are logged through
 * Utils.LogFile and turned into a fallback result: null for lists and single records, false for
 * writes, 0 for dashboard numbers. The progress methods form a drill-down, each passing IDs from a
 * ProgressModel it returns into the next level's query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELRARA {
  partial class DB_Helper {

    /// <summary>
    /// Binds one named parameter through the System.Data.IDbCommand interface rather than the
    /// provider's own parameter API, so every query here binds values the same way.
    /// </summary>
    private static void AddParameter(Finisar.SQLite.SQLiteCommand cmd, string name, object value) {
      System.Data.IDbCommand dbCmd = cmd;
      System.Data.IDbDataParameter param = dbCmd.CreateParameter();
      param.ParameterName = name;
      // A null value is stored as an empty string, so a null UserAnswer is written as "" and never
      // as a database NULL.
      param.Value = value ?? string.Empty;
      dbCmd.Parameters.Add(param);
    }

    #region QUESTIONS_TABLE
    /// <summary>
    /// Returns every question row whose TestID matches, in the order the reader yields them. With
    /// no match it returns an empty list; null means an exception was logged, so callers must tell
    /// the two apart.
    /// </summary>
    public List<QUESTIONS_TABLE> getQUESTIONS(string TestID) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();

        List<QUESTIONS_TABLE> QUESTIONS_list = new List<QUESTIONS_TABLE>();
        QUESTIONS_TABLE QUESTIONS_obj = null;
        // TestID arrives as a string and is bound as text; the table name comes from a field and
        // is concatenated, not bound.
        string CommandText = "SELECT * FROM " + sQUESTIONS_TABLE + " WHERE TestID=@TestID";
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        AddParameter(sql_cmd, "@TestID", TestID);
        // Each row becomes a QUESTIONS_TABLE. Convert.ToString turns a NULL text column into "",
        // but Convert.ToInt32 on a NULL numeric column throws, which sends the whole call to the
        // catch and yields null.
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          QUESTIONS_obj = new QUESTIONS_TABLE() {
            ID = Convert.ToInt32(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.ID]),
            Question = Convert.ToString(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.Question]),
            QuestionNumber = Convert.ToInt32(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber]),
            UserAnswer = Convert.ToString(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer]),
            UserAnswerValue = Convert.ToString(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue]),
            Status = Convert.ToInt32(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.Status]),
            TestID = Convert.ToInt32(sqlite_dtreader[QUESTIONS_TABLE.COLUMN_NAMES.TestID])
          };

          QUESTIONS_list.Add(QUESTIONS_obj);
        }
        // The reader is closed before returning the list, ahead of the finally block that closes
        // the connection.
        sqlite_dtreader.Close();
        return QUESTIONS_list;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      // Reached only after the catch has logged an exception.
      return null;
    }
    /// <summary>
    /// Deletes all questions of one test in a single transaction. It returns true even when no row
    /// matched, because the affected-row count from ExecuteNonQuery is not checked.
    /// </summary>
    public bool deleteTestQUESTIONS(string TestID) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        string CommandText = "DELETE FROM " + sQUESTIONS_TABLE + " WHERE " + QUESTIONS_TABLE.COLUMN_NAMES.TestID + "=@TestID";
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        AddParameter(sql_cmd, "@TestID", TestID);
        // The transaction is set on the command before execution so that the commit below, or the
        // rollback in the catch, applies to this delete.
        sql_cmd.Transaction = sql_con.BeginTransaction();
        sql_cmd.ExecuteNonQuery();
        sql_cmd.Transaction.Commit();
        return true;
      }
      catch (Exception ex) {
        // The null-conditional chain keeps the rollback from throwing when the failure came before
        // the command or its transaction existed, for example while opening the connection.
        sql_cmd?.Transaction?.Rollback();
        Utils.LogFile(ex.Message, ex.ToString());
        return false;
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
    }
    /// <summary>
    /// Inserts one question and reports success as true or false.
    /// </summary>
    public bool addQUESTIONSToDB(QUESTIONS_TABLE qtobj) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        // ID is not in the column list, so its value is left to the table definition; the other
        // six columns are bound by name.
        string CommandText = "INSERT INTO " + sQUESTIONS_TABLE + " "
            + "(" + QUESTIONS_TABLE.COLUMN_NAMES.Question + ", "
            + QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber + ", "
            + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer + ", "
            + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue + ", "
            + QUESTIONS_TABLE.COLUMN_NAMES.Status + ", "
            + QUESTIONS_TABLE.COLUMN_NAMES.TestID + ") VALUES "
            + "( @Question, @QuestionNumber, @UserAnswer, @UserAnswerValue, @Status, @TestID )";
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        AddParameter(sql_cmd, "@Question", qtobj.Question);
        // QuestionNumber, Status and TestID are bound as their ToString() text, so the column type
        // in the table decides how they are stored.
        AddParameter(sql_cmd, "@QuestionNumber", qtobj.QuestionNumber.ToString());
        AddParameter(sql_cmd, "@UserAnswer", qtobj.UserAnswer);
        AddParameter(sql_cmd, "@UserAnswerValue", qtobj.UserAnswerValue);
        AddParameter(sql_cmd, "@Status", qtobj.Status.ToString());
        AddParameter(sql_cmd, "@TestID", qtobj.TestID.ToString());
        // Each single insert gets its own transaction; the list overload below shares one
        // transaction across all rows.
        sql_cmd.Transaction = sql_con.BeginTransaction();
        sql_cmd.ExecuteNonQuery();
        sql_cmd.Transaction.Commit();

        return true;
      }
      catch (Exception ex) {
        sql_cmd?.Transaction?.Rollback();
        Utils.LogFile(ex.Message, ex.ToString());
        return false;
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
    }
    /// <summary>
    /// Inserts a whole list in one transaction, so it is all or nothing: if any row fails, the
    /// catch rolls back every row already inserted and returns false. An empty list commits an
    /// empty transaction and returns true.
    /// </summary>
    public bool addQUESTIONSToDB(List<QUESTIONS_TABLE> qtobjList) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandTimeout = 0;
        // One command and one transaction are reused for every row; only the parameter values
        // change between iterations.
        sql_cmd.Transaction = sql_con.BeginTransaction();

        string CommandText = "";
        // For each item, the same INSERT text is rebuilt, then the parameters are reset and bound
        // again.
        foreach (QUESTIONS_TABLE qtobj in qtobjList) {
          try {
            CommandText = "INSERT INTO " + sQUESTIONS_TABLE + " "
              + "("
              + QUESTIONS_TABLE.COLUMN_NAMES.Question + ", "
              + QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber + ", "
              + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer + ", "
              + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue + ", "
              + QUESTIONS_TABLE.COLUMN_NAMES.Status + ", "
              + QUESTIONS_TABLE.COLUMN_NAMES.TestID
              + ") VALUES ( @Question, @QuestionNumber, @UserAnswer, @UserAnswerValue, @Status, @TestID )";
            // Parameters must be cleared before each bind; otherwise each pass would add a second
            // set of @Question, @Status and so on beside the previous row's values.
            sql_cmd.CommandText = CommandText;
            ((System.Data.IDbCommand)sql_cmd).Parameters.Clear();
            AddParameter(sql_cmd, "@Question", qtobj.Question);
            AddParameter(sql_cmd, "@QuestionNumber", qtobj.QuestionNumber.ToString());
            AddParameter(sql_cmd, "@UserAnswer", qtobj.UserAnswer);
            AddParameter(sql_cmd, "@UserAnswerValue", qtobj.UserAnswerValue);
            AddParameter(sql_cmd, "@Status", qtobj.Status.ToString());
            AddParameter(sql_cmd, "@TestID", qtobj.TestID.ToString());
            sql_cmd.ExecuteNonQuery();
          }
          catch (Exception exsuper) {
            // The inner catch rethrows unchanged, so the outer catch still performs the rollback
            // and logging.
            throw;
          }
        }
        // Commit happens only after every insert has succeeded.
        sql_cmd.Transaction.Commit();
        return true;
      }
      catch (Exception ex) {
        // Rolls back the shared transaction, discarding all rows inserted earlier in this call.
        sql_cmd?.Transaction?.Rollback();
        Utils.LogFile(ex.Message, ex.ToString());
        return false;
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
    }
    #endregion

    #region TESTS_SCORES_TABLE
    /// <summary>
    /// Returns score rows not yet flagged as submitted to the server, that is, rows with
    /// IsSubmittedToServer = 0.
    /// </summary>
    public List<TESTS_SCORES_TABLE> getUnSyncedTestsScores() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();

        List<TESTS_SCORES_TABLE> TESTS_SCORES_list = new List<TESTS_SCORES_TABLE>();
        TESTS_SCORES_TABLE TESTS_SCORES_obj = null;
        // The inner join keeps only scores whose TestID matches an ID in the tests table. A score
        // whose test row is gone is left out even when unsubmitted.
        string CommandText = string.Format("select a.* from " + sTESTS_SCORES_TABLE + " a inner join " + sTESTS_TABLE + " b on b.ID=a.TestID where a.IsSubmittedToServer=0");
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          // Score is read as a double and narrowed to float. TestTakenDateTime is kept as the
          // stored text, with no date parsing.
          TESTS_SCORES_obj = new TESTS_SCORES_TABLE() {
            ID = Convert.ToInt32(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.ID]),
            TestID = Convert.ToInt32(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestID]),
            StudentLoginID = Convert.ToString(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID]),
            Score = (float)Convert.ToDouble(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.Score]),
            TEST_MODE = Convert.ToInt32(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE]),
            TestTakenDateTime = Convert.ToString(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime]),
            IsSubmittedToServer = Convert.ToInt32(sqlite_dtreader[TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer])
          };

          TESTS_SCORES_list.Add(TESTS_SCORES_obj);
        }
        sqlite_dtreader.Close();
        return TESTS_SCORES_list;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    #endregion

    #region COMPETIION_RANKS_TABLE
    /// <summary>
    /// Looks up one rank row by ID. It returns null both when nothing matches and when an exception
    /// was logged.
    /// </summary>
    public COMPETITION_RANKS_TABLE getCompetitionRanksByID(string ID) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        COMPETITION_RANKS_TABLE obj = null;
        string CommandText = "SELECT * FROM " + sCOMPETITION_RANKS_TABLE + " WHERE ID=@ID;";
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        AddParameter(sql_cmd, "@ID", ID);
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        // The loop keeps overwriting obj, so if several rows shared the ID, the last one read
        // would be returned.
        while (sqlite_dtreader.Read()) {
          obj = new COMPETITION_RANKS_TABLE() {
            ID = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID]),
            Name = Convert.ToString(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name]),
            NumOfParticipants = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants]),
            Rank = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank]),
            UpdatedOn = (float)Convert.ToDouble(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn]),
          };
        }
        sqlite_dtreader.Close();
        // obj is still null here when the query returned no rows.
        return obj;
      }

      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      // Reached only after the catch has logged an exception.
      return null;
    }
    /// <summary>
    /// Lists all rank rows, most recently updated first, for the dashboard.
    /// </summary>
    public List<COMPETITION_RANKS_TABLE> getCompetitionRankForDashboard() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      List<COMPETITION_RANKS_TABLE> list_COMPETITION_RANKS = new List<COMPETITION_RANKS_TABLE>();

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        COMPETITION_RANKS_TABLE obj = null;
        string CommandText = string.Format("SELECT * FROM " + sCOMPETITION_RANKS_TABLE + " ORDER BY UpdatedOn DESC;");
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          // UpdatedOn starts at 0 and is read inside its own try, so if the indexer throws, for
          // example because the column is absent, the row is kept with UpdatedOn 0 instead of
          // failing the whole list.
          object UpdatedOn = 0;
          try {
            UpdatedOn = sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn];
          }
          catch (Exception exe) { }

          // The other four columns are read directly, so a failure on any of them still aborts the
          // method and returns null.
          obj = new COMPETITION_RANKS_TABLE() {
            ID = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID]),
            Name = Convert.ToString(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name]),
            NumOfParticipants = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants]),
            Rank = Convert.ToInt32(sqlite_dtreader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank]),
            UpdatedOn = (float)Convert.ToDouble(UpdatedOn),
          };
          list_COMPETITION_RANKS.Add(obj);
        }
        sqlite_dtreader.Close();
        return list_COMPETITION_RANKS;
      }

      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    /// <summary>
    /// Returns the average percentage across all competition rows as a whole number. It is 0 when
    /// there are no rows and also when an exception was logged.
    /// </summary>
    public int getTestScoreForDashboard() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        // Only ID, AttemptedMarks and MarksGained are selected, and no WHERE clause is used, so
        // every competition row counts.
        string CommandText = string.Format("select ID, AttemptedMarks, MarksGained from " + sCOMPETITION_TABLE);
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        int NumOfTests = 0, AvgScore = 0;
        double AttemptedMarks = 0, MarksGained = 0, Score = 0, TotalScore = 0;
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          NumOfTests++;
          // An empty or NULL AttemptedMarks defaults to 1, and an empty MarksGained defaults to 0,
          // so such a row adds a score of 0 rather than being skipped.
          AttemptedMarks = Convert.ToDouble(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["AttemptedMarks"])) ? 1 : sqlite_dtreader["AttemptedMarks"]);
          MarksGained = Convert.ToDouble(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["MarksGained"])) ? 0 : sqlite_dtreader["MarksGained"]);
          // Per-row percentage: 30 gained out of 40 attempted gives 75. An attempted value of
          // exactly 0 gives 0 instead of dividing by zero.
          Score = AttemptedMarks != 0 ? (MarksGained * 100) / AttemptedMarks : 0;
          TotalScore += Score;
        }
        sqlite_dtreader.Close();
        // Two rows scoring 75 and 50 give TotalScore 125 and an average of 62.5, which the int
        // cast truncates to 62. With no rows, NumOfTests is 0 and the result is 0.
        AvgScore = NumOfTests != 0 ? (int)(TotalScore / NumOfTests) : 0;
        return AvgScore;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      // Reached only after the catch has logged an exception.
      return 0;
    }
    #endregion

    #region COMPETITION_TABLE - Learning Progress
    /// <summary>
    /// Top level of the progress drill-down: one ProgressModel per competition, carrying its ID in
    /// pComp_id for getSubjectWiseProgress.
    /// </summary>
    public List<SHIELD.ProgressModel> getCompetitionWiseProgress() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        List<SHIELD.ProgressModel> list_PM = new List<SHIELD.ProgressModel>();
        // Marks are summed per (ID, Name) group before the percentage is computed, so each
        // competition's score is total gained over total attempted, not an average of row
        // percentages.
        string CommandText = string.Format("select ID, Name, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained "
                                         + "from " + sCOMPETITION_TABLE + " group by ID, Name order by ID asc");

        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;

        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          double _AttemptedMarks = Convert.ToDouble(sqlite_dtreader[COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks]);
          double _MarksGained = Convert.ToDouble(sqlite_dtreader[COMPETITION_TABLE.COLUMN_NAMES.MarksGained]);
          // Summed 130 gained over 200 attempted gives 65.0. A zero attempted sum gives 0.
          double _AvgScore = _AttemptedMarks != 0 ? (_MarksGained * 100) / _AttemptedMarks : 0;
          // pValue holds the truncated percentage as text, so 65.9 becomes "65".
          list_PM.Add(new SHIELD.ProgressModel() {
            pTitle = Convert.ToString(sqlite_dtreader[COMPETITION_TABLE.COLUMN_NAMES.Name]),
            pType = "Competition",
            pValue = ((int)_AvgScore).ToString(),
            pComp_id = Convert.ToString(sqlite_dtreader[COMPETITION_TABLE.COLUMN_NAMES.ID])
          });
        }
        sqlite_dtreader.Close();
        return list_PM;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    /// <summary>
    /// Second level: subjects of the competition whose ID is in pm.pComp_id, each returned with
    /// both pComp_id and its own ID in pSub_id for the topic level.
    /// </summary>
    public List<SHIELD.ProgressModel> getSubjectWiseProgress(SHIELD.ProgressModel pm) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        List<SHIELD.ProgressModel> list_PM = new List<SHIELD.ProgressModel>();
        string CommandText = "select ID, Name, CompetitionID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained "
                           + "from " + sSUBJECTS_TABLE + " WHERE CompetitionID=@CompetitionID group by ID, Name, CompetitionID order by ID asc";

        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        // pm.pComp_id is bound as a string; a null ID is bound as an empty string by AddParameter.
        AddParameter(sql_cmd, "@CompetitionID", pm.pComp_id);

        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          double _AttemptedMarks = Convert.ToDouble(sqlite_dtreader[SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks]);
          double _MarksGained = Convert.ToDouble(sqlite_dtreader[SUBJECTS_TABLE.COLUMN_NAMES.MarksGained]);
          double _AvgScore = _AttemptedMarks != 0 ? (_MarksGained * 100) / _AttemptedMarks : 0;
          list_PM.Add(new SHIELD.ProgressModel() {
            pTitle = Convert.ToString(sqlite_dtreader[SUBJECTS_TABLE.COLUMN_NAMES.Name]),
            pType = "Subject",
            pValue = ((int)_AvgScore).ToString(),
            pComp_id = Convert.ToString(sqlite_dtreader[SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID]),
            pSub_id = Convert.ToString(sqlite_dtreader[SUBJECTS_TABLE.COLUMN_NAMES.ID])
          });
        }
        sqlite_dtreader.Close();
        return list_PM;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    /// <summary>
    /// Third level: topics filtered by both the competition and the subject carried in pm. Each
    /// result also carries its own ID in pTop_id for getSubTopicWiseProgress.
    /// </summary>
    public List<SHIELD.ProgressModel> getTopicWiseProgress(SHIELD.ProgressModel pm) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        List<SHIELD.ProgressModel> list_PM = new List<SHIELD.ProgressModel>();
        string CommandText = "select ID, Name, CompetitionID, SubjectID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained "
                           + "from " + sTOPICS_TABLE + " WHERE CompetitionID=@CompetitionID AND SubjectID=@SubjectID group by ID, Name, CompetitionID, SubjectID order by ID asc";
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        // Both IDs must be set on pm; a missing one is bound as "" and will match only rows that
        // store that value.
        AddParameter(sql_cmd, "@CompetitionID", pm.pComp_id);
        AddParameter(sql_cmd, "@SubjectID", pm.pSub_id);
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          double _AttemptedMarks = Convert.ToDouble(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks]);
          double _MarksGained = Convert.ToDouble(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.MarksGained]);
          double _AvgScore = _AttemptedMarks != 0 ? (_MarksGained * 100) / _AttemptedMarks : 0;
          list_PM.Add(new SHIELD.ProgressModel() {
            pTitle = Convert.ToString(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.Name]),
            pType = "Topic",
            pValue = ((int)_AvgScore).ToString(),
            pComp_id = Convert.ToString(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.CompetitionID]),
            pSub_id = Convert.ToString(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.SubjectID]),
            pTop_id = Convert.ToString(sqlite_dtreader[TOPICS_TABLE.COLUMN_NAMES.ID])
          });
        }
        sqlite_dtreader.Close();
        return list_PM;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    /// <summary>
    /// Fourth level: sub-topics filtered only by pm.pTop_id, with no competition or subject
    /// condition.
    /// </summary>
    public List<SHIELD.ProgressModel> getSubTopicWiseProgress(SHIELD.ProgressModel pm) {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        List<SHIELD.ProgressModel> list_PM = new List<SHIELD.ProgressModel>();
        string CommandText = "select ID, Name, TopicID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained "
                           + "from " + sSUB_TOPICS_TABLE + " WHERE TopicID=@TopicID group by ID, Name, TopicID order by ID asc";

        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        // Only pTop_id from the incoming model is used here.
        AddParameter(sql_cmd, "@TopicID", pm.pTop_id);

        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          double _AttemptedMarks = Convert.ToDouble(sqlite_dtreader[SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks]);
          double _MarksGained = Convert.ToDouble(sqlite_dtreader[SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained]);
          double _AvgScore = _AttemptedMarks != 0 ? (_MarksGained * 100) / _AttemptedMarks : 0;
          // This level puts the sub-topic's own ID in pSub_id, sets pTop_id to its parent topic
          // and leaves pComp_id unset. Code reading these models must not treat pSub_id as a
          // subject ID at this level.
          list_PM.Add(new SHIELD.ProgressModel() {
            pTitle = Convert.ToString(sqlite_dtreader[SUB_TOPICS_TABLE.COLUMN_NAMES.Name]),
            pType = "SubTopic",
            pValue = ((int)_AvgScore).ToString(),
            pTop_id = Convert.ToString(sqlite_dtreader[SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID]),
            pSub_id = Convert.ToString(sqlite_dtreader[SUB_TOPICS_TABLE.COLUMN_NAMES.ID]),
            pHideToggler = false
          });
        }
        sqlite_dtreader.Close();
        return list_PM;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return null;
    }
    /// <summary>
    /// Returns one whole-number completion percentage averaged over all media rows whose filename
    /// ends with one of the five FileTypesExtension values.
    /// </summary>
    public int getReadingProgressForDashboard() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;

      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        // The extensions are concatenated into LIKE patterns with a leading %, so each pattern
        // matches any filename that ends with that extension text.
        string CommandText = string.Format("select filename, TotalDuration, CompletedDuration, ReviewCount from " + MEDIA_TABLE_NAME
                                         + " where filename like '%" + FileTypesExtension.mp4 + "' or filename like '%" + FileTypesExtension.swf
                                         + "' or filename like '%" + FileTypesExtension.epub + "' or filename like '%" + FileTypesExtension.pdf
                                         + "' or filename like '%" + FileTypesExtension.mp3 + "'");
        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;

        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        // AvgScore is used here as a running sum of per-row percentages; it becomes an average
        // only at the return.
        int RecCount = 0, ReviewCount_L = -1, AvgScore = 0;
        while (sqlite_dtreader.Read()) {
          RecCount++;
          // An empty TotalDuration defaults to 1, and empty CompletedDuration and ReviewCount
          // default to 0.
          int TotalDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["TotalDuration"])) ? 1 : sqlite_dtreader["TotalDuration"]);
          int CompletedDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["CompletedDuration"])) ? 0 : sqlite_dtreader["CompletedDuration"]);
          int ReviewCount = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["ReviewCount"])) ? 0 : sqlite_dtreader["ReviewCount"]);
          if (ReviewCount > ReviewCount_L)
            CompletedDuration = TotalDuration;
          // Per-row integer percentage: 1 completed out of 3 gives 100 / 3 = 33. A TotalDuration
          // of 0 adds 0.
          AvgScore += TotalDuration != 0 ? (CompletedDuration * 100) / TotalDuration : 0;
        }
        sqlite_dtreader.Close();
        // Integer division: row percentages 50 and 75 sum to 125, and 125 / 2 gives 62.
        return AvgScore / RecCount;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      return 0;
    }
    /// <summary>
    /// Returns five ProgressModel entries in a fixed order (VIDEOs, PDFs, SWFs, EPUBs, AUDIOs),
    /// each holding the average completion percentage of its group as text. An empty group still
    /// appears, with "0".
    /// </summary>
    public List<SHIELD.ProgressModel> getMediaTypeWiseProgress() {
      Finisar.SQLite.SQLiteConnection sql_con = null;
      Finisar.SQLite.SQLiteCommand sql_cmd = null;
      try {
        sql_con = new Finisar.SQLite.SQLiteConnection(this.ConnectionString2);
        sql_con.Open();
        List<SHIELD.ProgressModel> list_PM = new List<SHIELD.ProgressModel>();
        List<MediaRecord> LARecords = new List<MediaRecord>();
        // Same filename filter as getReadingProgressForDashboard, built in two string pieces.
        string CommandText = string.Format("select filename, TotalDuration, CompletedDuration, ReviewCount from " + MEDIA_TABLE_NAME + " where ");
        CommandText += string.Format(" filename like '%" + FileTypesExtension.mp4
          + "' or filename like '%" + FileTypesExtension.pdf
          + "' or filename like '%" + FileTypesExtension.swf
          + "' or filename like '%" + FileTypesExtension.epub
          + "' or filename like '%" + FileTypesExtension.mp3
          + "'");

        sql_cmd = sql_con.CreateCommand();
        sql_cmd.CommandText = CommandText;
        sql_cmd.CommandTimeout = 0;
        Finisar.SQLite.SQLiteDataReader sqlite_dtreader = sql_cmd.ExecuteReader();
        while (sqlite_dtreader.Read()) {
          // Each row's durations are read with the same empty-value defaults as the dashboard
          // method, then buffered into MediaRecord objects so grouping can happen in memory after
          // the reader closes.
          int TotalDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["TotalDuration"])) ? 1 : sqlite_dtreader["TotalDuration"]);
          int CompletedDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["CompletedDuration"])) ? 0 : sqlite_dtreader["CompletedDuration"]);
          int ReviewCount = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(sqlite_dtreader["ReviewCount"])) ? 0 : sqlite_dtreader["ReviewCount"]);
          if (ReviewCount > -1)
            CompletedDuration = TotalDuration;

          // filePath keeps the stored filename, and the grouping below is based on it.
          LARecords.Add(new MediaRecord { filePath = Convert.ToString(sqlite_dtreader["filename"]), totalDuration = TotalDuration, completedDuration = CompletedDuration });
        }
        sqlite_dtreader.Close();

        List<MediaRecord> VideoList = new List<MediaRecord>();
        // A group is chosen by taking the text after the last dot, lowercasing and trimming it,
        // and comparing it with a fixed literal. A name with no dot has LastIndexOf -1, so the
        // whole name is compared.
        VideoList = LARecords.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "eub").ToList();
        // The sum of per-record integer percentages; for example, records at 40 and 90 sum to 130.
        int Avg_V = VideoList.Sum(x => (x.totalDuration != 0 ? (x.completedDuration * 100) / x.totalDuration : 0));
        // The group average is the sum divided by the record count with integer division, so 130 /
        // 2 gives "65". An empty group yields "0" rather than dividing by zero.
        list_PM.Add(new SHIELD.ProgressModel() {
          pTitle = "VIDEOs",
          pType = "VIDEOs",
          pValue = (VideoList.Count() != 0 ? Avg_V / (VideoList.Count()) : 0).ToString()
        });

        List<MediaRecord> PdfList = new List<MediaRecord>();
        PdfList = LARecords.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "epd").ToList();
        int Avg_P = PdfList.Sum(x => (x.totalDuration != 0 ? (x.completedDuration * 100) / x.totalDuration : 0));
        list_PM.Add(new SHIELD.ProgressModel() {
          pTitle = "PDFs",
          pType = "PDFs",
          pValue = (PdfList.Count() != 0 ? Avg_P / (PdfList.Count()) : 0).ToString()
        });

        List<MediaRecord> SwfList = new List<MediaRecord>();
        SwfList = LARecords.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "ewf").ToList();
        int Avg_S = SwfList.Sum(x => (x.totalDuration != 0 ? (x.completedDuration * 100) / x.totalDuration : 0));
        list_PM.Add(new SHIELD.ProgressModel() {
          pTitle = "SWFs",
          pType = "SWFs",
          pValue = (SwfList.Count() != 0 ? Avg_S / (SwfList.Count()) : 0).ToString()
        });

        List<MediaRecord> EpubList = new List<MediaRecord>();
        EpubList = LARecords.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "epb").ToList();
        int Avg_E = EpubList.Sum(x => (x.totalDuration != 0 ? (x.completedDuration * 100) / x.totalDuration : 0));
        list_PM.Add(new SHIELD.ProgressModel() {
          pTitle = "EPUBs",
          pType = "EPUBs",
          pValue = (EpubList.Count() != 0 ? Avg_E / (EpubList.Count()) : 0).ToString()
        });

        List<MediaRecord> AudioList = new List<MediaRecord>();
        AudioList = LARecords.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "eum").ToList();
        int Avg_A = AudioList.Sum(x => (x.totalDuration != 0 ? (x.completedDuration * 100) / x.totalDuration : 0));
        list_PM.Add(new SHIELD.ProgressModel() {
          pTitle = "AUDIOs",
          pType = "AUDIOs",
          pValue = (AudioList.Count() != 0 ? Avg_A / (AudioList.Count()) : 0).ToString()
        });
        // The list always holds exactly five entries on success, whatever the table contains.
        return list_PM;
      }
      catch (Exception ex) {
        Utils.LogFile(ex.Message, ex.ToString());
      }
      finally {
        sql_con.Close();
        sql_con = null;
        sql_cmd = null;
      }
      // Reached only after the catch has logged an exception.
      return null;
    }
    #endregion
  }
}
