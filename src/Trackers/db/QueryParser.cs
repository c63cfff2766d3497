/*
 * Builds a QueryInfo naming a SQL command's operation and table, and keeps its text with literals
 * optionally masked. Stored procedures use the command text as the table and list their non-null
 * parameters after it. Other command types go to the nested QueryParser, which splits the text on
 * ';', tries an ordered list of regular expressions on each statement, and falls back to
 * stored-procedure patterns. It returns a DbStatement for the first statement it can classify.
 * When nothing is found, the QueryInfo constructor stores 'unknown-operation' and uses the SQL
 * itself as the table, which IsQueryNormal reports as not normal.
 */
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace DotNetAgent.Trackers.db
{
    public class QueryInfo : global::DotNetAgent.BasicTypes.Trackers.db.IQueryInfo
    {
        /// <summary>
        /// Operation stored when parsing found none; IsQueryNormal tests for it.
        /// </summary>
        public const string UNKNOWN_OPERATION = "unknown-operation";

        public string Sql { get; private set; }

        public string Table { get; private set; }

        public string Operation { get; private set; }

        public bool IsQueryNormal
        {
            // The constructor never leaves Operation empty, so the result rests on the second
            // clause. It is false when the unknown operation and Table equal to Sql occur
            // together, as for text that no pattern classified.
            get { return (!string.IsNullOrEmpty(this.Operation) || !string.IsNullOrEmpty(this.Table)) && !(this.Operation == UNKNOWN_OPERATION && this.Table == this.Sql); }
        }

        public bool IsLengthNormal
        {
            // The limit is 70 characters, and a null Sql counts as not normal.
            get { return this.Sql != null && this.Sql.Length <= 70; }
        }

        public bool IsExternal { get; set; }

        /// <summary>
        /// -1 means no count has been set yet; SetRecordsAffected replaces it.
        /// </summary>
        public int RecordsAffected { get; private set; }

        public void SetRecordsAffected(int count)
        {
            this.RecordsAffected = count;
        }

        public QueryInfo(string sql) : this(sql, null, null)
        {
        }

        /// <summary>
        /// Callers go through CreateQueryInfo or the one-argument constructor, which passes nulls
        /// so that both defaults below apply.
        /// </summary>
        private QueryInfo(string sql, string operation, string table)
        {
            this.Sql = sql;
            if (string.IsNullOrEmpty(operation)) operation = UNKNOWN_OPERATION;
            this.Operation = operation;
            // With no table, Table becomes the SQL text, which is the case IsQueryNormal checks
            // for.
            if (string.IsNullOrEmpty(table)) table = sql;
            this.Table = table;
            this.RecordsAffected = -1;
        }

        public static QueryInfo CreateQueryInfo(string commandText, SqlCommandType commandType, bool parameterised, IDictionary<string, object> parameters)
        {
            string sql = commandText;
            string tableName = string.Empty;
            string operation = string.Empty;
            switch (commandType)
            {
                case SqlCommandType.StoredProcedure:
                    // The command text is used, unparsed, as the table name.
                    tableName = commandText;
                    operation = "storedprocedure";
                    if (parameters != null)
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (KeyValuePair<string, object> strPair in parameters)
                        {
                            // Example: 'GetUser' with @id=5 and @name=null becomes "GetUser
                            // @id='5'". Null values are skipped and the final comma is trimmed.
                            if (strPair.Value != null) builder.AppendFormat(" {0}='{1}',", strPair.Key, strPair.Value.ToString());
                        }
                        sql += builder.ToString().TrimEnd(',');
                    }
                    break;
                default:
                    // Every type other than StoredProcedure is parsed as text. An invalid result
                    // leaves both fields empty, so the constructor's defaults apply.
                    DbStatement dbStatement = QueryParser.ParseSQLStatement(commandText);
                    AgentLogger.Instance.Log.DebugFormat("parsedDbStatement IsValid {0}", dbStatement.IsValid().ToString());
                    if (dbStatement.IsValid())
                    {
                        tableName = dbStatement.TableName;
                        operation = dbStatement.Operation;
                    }
                    break;
            }

            // Masking runs after the parameter list is appended, so those quoted values are masked
            // too: "GetUser @id='5'" becomes 'GetUser @id=?'.
            if (parameterised)
                sql = GetMaskedSql(sql);

            return new QueryInfo(sql, operation, tableName);
        }

        /// <summary>
        /// Quoted strings in either quote style become '?', then digits directly after '=' become
        /// '=?'. Example: "name='bob' and id=42" gives "name=? and id=?". 'id = 42' keeps its
        /// digits because a space follows the '='.
        /// </summary>
        public static string RemoveLiterals(string query)
        {
            //matches 'string'
            Regex stringMatcher1 = new Regex(@"'(.*?[^'])??'", RegexOptions.IgnoreCase);

            //matches "string"
            Regex stringMatcher2 = new Regex("\"(.*?[^\"])??\"", RegexOptions.IgnoreCase);

            //matches numbers; also the number should be preceded by an equal to
            Regex numberMatcher = new Regex(@"=\d+", RegexOptions.IgnoreCase);

            String replacement = "?";
            String numReplacement = "=" + replacement;

            String result = query;
            
            //regex array for single quotes, double quotes
            Regex[] QUERY_MATCHER_ARRAY = new Regex[] { stringMatcher1, stringMatcher2 };
            foreach (Regex reg in QUERY_MATCHER_ARRAY)
            {
                result = reg.Replace(result, replacement); //replace all the strings with "?"  
            }

            result = numberMatcher.Replace(result, numReplacement); //replace all the numbers with "=?"
            return result; 
        }

        /// <summary>
        /// Scans the text once, copying identifiers and symbols and replacing each quoted string or
        /// number with one '?'. Example: "select * from t1 where a=12.5 and b='x'" becomes "select
        /// * from t1 where a=? and b=?". 't1' keeps its digit because it is read as an identifier.
        /// </summary>
        private static string GetMaskedSql(string sql)
        {
            if (sql == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            int length = sql.Length;
            for (int i = 0; i < length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '\"')
                { // quoted string

                    char quote = c;
                    sb.Append('?');
                    // Steps past the opening quote. The inner loop ends only on the same quote
                    // character, so a double quote inside single quotes is skipped over.
                    i++;
                    for (; i < length; i++)
                    {
                        c = sql[i];
                        // A backslash consumes the next character, so \' does not end the string.
                        if (c == '\\' && i < length - 1)
                        { // skip next character in case it's a quote
                            i++;
                        }
                        else if (c == quote)
                        {
                            break;
                        }
                    }

                    // A string with no closing quote ends the output at its '?'.
                    if (i >= length)
                    {
                        break; // EOS
                    }
                }
                else if (Char.IsDigit(c) || (c == '.' && i < length - 1 && Char.IsDigit(sql[i + 1])))
                { // number

                    // A number starts with a digit, or with a '.' followed by a digit, and then
                    // takes all digits and dots. So '1.2.3' becomes one '?', and '-5' becomes '-?'
                    // because '-' is copied as a symbol.
                    sb.Append('?');
                    while (i < length)
                    {
                        c = sql[i];
                        if (!Char.IsDigit(c) && c != '.')
                        {
                            break;
                        }

                        i++;
                    }

                    if (i >= length)
                    {
                        break; // EOS
                    }
                    else
                    {
                        // Steps back so the outer loop's i++ lands on the first character after
                        // the number.
                        i--; // adjust back
                    }
                }
                else if (Char.IsLetter(c) || c == '_')
                { // keyword/identifier

                    // After a leading letter or '_', all letters, digits and '_' are copied
                    // unchanged.
                    while (i < length)
                    {
                        c = sql[i];
                        if (!Char.IsLetter(c) && c != '_' && !Char.IsDigit(c))
                        {
                            break;
                        }

                        sb.Append(c);
                        i++;
                    }

                    if (i >= length)
                    {
                        break;
                    }
                    else
                    {
                        // Steps back so the outer loop's i++ does not skip the character that
                        // ended the identifier.
                        i--; // adjust back
                    }
                }
                else
                {//symbols does not need masking
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Result of ParseSQLStatement, which always sets Query to the full input text, even when
        /// parsing fails.
        /// </summary>
        private struct DbStatement
        {
            public string Query { get; set; }

            public string Operation { get; set; }

            public string TableName { get; set; }

            public string Parameters { get; set; }

            public string Values { get; set; }

            public bool IsStoredProcedure { get; set; }

            public override string ToString()
            {
                return (string.Format("{0}-{1};", this.Operation, this.TableName));
            }

            public bool IsValid()
            {
                // Both fields are required; CreateQueryInfo uses Operation and TableName only when
                // this holds.
                return !string.IsNullOrEmpty(Operation) && !string.IsNullOrEmpty(TableName);
            }
        }

        private class QueryParser
        {
            public const string SelectMatcher = @"(?=^/\*.*\*/*\s\bset\b.*;\s*\bselect\b|^/\*.*\*/*\s\bselect\b|^\bset\b.*;\s*\bselect\b|^\bselect\b).*?from\s+([^\s,(;]*)";
            /// <summary>
            /// Groups: 1 'select ', 2 optional distinct or into, 3 column list, 4 'from ', 5 table,
            /// 6 rest. ParseSQLStatement takes the table from the second-to-last group.
            /// </summary>
            public const string SelectParser = @"(select\s+)(distinct|into\s+)?(.*?)(\bfrom?\s+)([^\s\n,;]*)\s*(.*)";
            public const string FromMatcher = @"\s+from\s+";
            /// <summary>
            /// Groups: 1 'insert', 2 optional 'into', 3 table, 4 rest.
            /// </summary>
            public const string InsertMatcher = @"(insert\s+)(into\s+)?([^\s(,;]*)(.*)";
            /// <summary>
            /// The lookbehind skips 'for update', so such select statements can reach SelectRegex
            /// later in the list.
            /// </summary>
            public const string UpdateMatcher = @"(?<!\bfor\s+)(update\s+)([^\s,;]*)(.*)";
            /// <summary>
            /// 'delete * from t', 'delete from t' and 'delete t' all put the table in group 4.
            /// </summary>
            public const string DeleteMatcher = @"(delete\s+)(\*\s+)?(from\s+)?([^\s]*)(.*)";
            /// <summary>
            /// For create, drop and alter, group 3 holds table, procedure or database when present,
            /// and group 4 holds the object name.
            /// </summary>
            public const string CreateMatcher = @"(create\s+)((table|procedure|database)\s+)?([^\s]*)(.*)";
            public const string DropMatcher = @"(drop\s+)((table|procedure|database)\s+)?([^\s]*)(.*)";
            public const string AlterMatcher = @"(alter\s+)((table|procedure|database)\s+)?([^\s]*)(.*)";
            /// <summary>
            /// Anchored at the start. 'execute x' does not match here because 'exec' must be
            /// followed by whitespace.
            /// </summary>
            public const string ExecMatcher = @"^exec\s+([^\s]*).*";
            public const string ExecuteMatcher = @"^execute\s+([^\s]*).*";
            public const string SPMatcher = @"(sp_\s*[^\s]*).*";
            /// <summary>
            /// Matches any text and takes its first whitespace-delimited token, so the
            /// stored-procedure pass classifies any non-empty statement.
            /// </summary>
            public const string EmptySPMatcher = @"^(\s*[^\s]*).*";
            public const RegexOptions RegexOption = RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline;

            /// <summary>
            /// Singleline lets '.' cross newlines, so the trailing groups take the rest of
            /// multi-line statements. IgnoreCase lets keywords match in any case.
            /// </summary>
            private static readonly Regex SelectRegex = new Regex(SelectParser, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex FromRegex = new Regex(FromMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex DropRegex = new Regex(DropMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex InsertRegex = new Regex(InsertMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex UpdateRegex = new Regex(UpdateMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex DeleteRegex = new Regex(DeleteMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex CreateRegex = new Regex(CreateMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex AlterRegex = new Regex(AlterMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex ExecRegex = new Regex(ExecMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex ExecuteRegex = new Regex(ExecuteMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex SPRegex = new Regex(SPMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex EmptySPRegex = new Regex(EmptySPMatcher, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);

            /// <summary>
            /// Order matters because FindRegex returns the first pattern that matches anywhere in
            /// the text. For example, 'insert into t select * from s' is classified by InsertRegex
            /// before SelectRegex is tried.
            /// </summary>
            private static readonly List<Regex> queryMatchers = new List<Regex> { CreateRegex, AlterRegex, DropRegex, InsertRegex, UpdateRegex, DeleteRegex, SelectRegex, FromRegex };
            private static readonly List<Regex> storedProcedureMatchers = new List<Regex> { ExecRegex, ExecuteRegex, SPRegex, EmptySPRegex };

            /// <summary>
            /// Returns null for empty text, when no pattern matches, or when matching throws.
            /// </summary>
            private static Regex FindRegex(string sqlQuery, SqlCommandType commandType)
            {
                Regex regEx;
                if (string.IsNullOrEmpty(sqlQuery)) return null;

                try
                {
                    // Text uses queryMatchers; any other command type uses
                    // storedProcedureMatchers.
                    var regExList = commandType == SqlCommandType.Text ? queryMatchers : storedProcedureMatchers;
                    regEx = regExList.Find(p => p.IsMatch(sqlQuery));
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception parsing regex for {0}; {1}", sqlQuery, ex.Message);
                    regEx = null;
                }

                return regEx;
            }

            /// <summary>
            /// Returns every group of the first matching pattern, trimmed, with index 0 holding the
            /// whole match. Returns null for empty input, when nothing matches, or on an exception.
            /// </summary>
            public static string[] ParseQuery(string sqlQuery, SqlCommandType commandType)
            {
                string[] result = null;
                if (string.IsNullOrEmpty(sqlQuery)) return result;

                try
                {
                    Match match = null;
                    Regex regEx = FindRegex(sqlQuery, commandType);
                    if (regEx != null)
                    {
                        match = regEx.Match(sqlQuery);
                    }
                    
                    if (match != null && match.Groups != null && match.Groups.Count > 0)
                    {
                        result = new string[match.Groups.Count];
                        for (int i = 0; i < match.Groups.Count; i++)
                        {
                            result[i] = match.Groups[i].Value.Trim();
                        }
                    }
                }
                catch (Exception)
                {
                    result = null;
                }
                return result;
            }

            public static DbStatement ParseSQLStatement(string sqlQuery)
            {
                DbStatement resultStmt = new DbStatement();
                try
                {
                    // Statements separated by ';' are tried in order, and empty pieces are
                    // dropped. Null input throws here and comes back as an empty statement through
                    // the catch.
                    string[] allQueries = sqlQuery.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < allQueries.Length; i++)
                    {
                        string query = allQueries[i].Trim();
                        if (string.IsNullOrEmpty(query)) continue;
                        bool isSp = false;
                        // Text patterns are tried first and stored-procedure patterns only if none
                        // matched; isSp records that second pass.
                        string[] querySplit = ParseQuery(query, SqlCommandType.Text);
                        if (querySplit == null)
                        {
                            querySplit = ParseQuery(query, SqlCommandType.StoredProcedure);
                            isSp = querySplit != null;
                        }

                        if (querySplit == null || querySplit.Length == 0) continue;

                        // Example: 'update orders set x=1' gives groups ['update orders set x=1',
                        // 'update', 'orders', 'set x=1']. That makes Operation 'update', TableName
                        // 'orders' (second-to-last), Parameters 'orders' and Values 'set x=1'.
                        if (querySplit.Length > 1 && !isSp)
                        {
                            DbStatement stmt = new DbStatement()
                            {
                                Query = querySplit[0],
                                Operation = querySplit[1].Trim(),
                                TableName = querySplit[querySplit.Length - 2].Trim()
                            };
                            stmt.Parameters = querySplit.Length > 2 ? querySplit[2] : "";
                            stmt.Values = querySplit[querySplit.Length - 1];
                            // An invalid statement, such as one with an empty table group, lets
                            // the loop try the next ';' piece.
                            if (stmt.IsValid())
                            {
                                resultStmt = stmt;
                                break;
                            }
                        }
                        else
                        {
                            // Also reached when a text pattern produced a single group. For
                            // stored-procedure patterns group 1 holds the name, e.g. 'exec
                            // dbo.GetUser @id=1' gives 'dbo.GetUser'. This branch always ends the
                            // loop, even for the first-word match.
                            string spName = querySplit.Length > 1 ? querySplit[1] : querySplit[0];
                            DbStatement stmt = new DbStatement()
                            {
                                Operation = "storedprocedure",
                                TableName = spName.Trim(),
                                IsStoredProcedure = true
                            };
                            resultStmt = stmt;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    resultStmt = new DbStatement();
                }
                finally
                {
                    // Runs after the catch as well, so the returned statement always carries the
                    // original text.
                    resultStmt.Query = sqlQuery;
                }

                return resultStmt;
            }

            /// <summary>
            /// Collapses spaces and line breaks into single spaces and adds one after each token,
            /// e.g. "select  *\r\nfrom t" becomes "select * from t ". Tabs are not split on. Null
            /// or empty input is returned as is.
            /// </summary>
            public static string GetFormattedQuery(string sqlQuery)
            {
                if (string.IsNullOrEmpty(sqlQuery)) return sqlQuery;
                string formattedQuery = sqlQuery;
                try
                {
                    string[] splittedQuery = formattedQuery.Split(new string[] { " ", "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    if (splittedQuery.Length > 0)
                    {
                        StringBuilder formattedQB = new StringBuilder();
                        foreach (var item in splittedQuery)
                        {
                            formattedQB.Append(item); formattedQB.Append(" ");
                        }
                        formattedQuery = formattedQB.ToString();
                    }
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception in parsing query {0}", ex.Message);
                    formattedQuery = sqlQuery;
                }
                return formattedQuery;
            }

            /// <summary>
            /// Returns the index of the first element exactly equal to p, compared
            /// case-sensitively, or -1.
            /// </summary>
            private static int FindIndex(string[] querySplit, string p)
            {
                for (int i = 0; i < querySplit.Length; i++)
                {
                    if (querySplit[i] == p)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }
    }
}
