// Stand-in for SQL Server: CASE results of mixed bit and literal, WITH RECURSIVE, #temp tables, statements run
// together without semicolons, and stored procedures. CREATE PROCEDURE becomes a PL/pgSQL function. Each result set that the
// procedure SELECTs is kept in a temporary table tsql_result_<n> of the session, and the function's one OUT value
// tsql_results counts them; TSqlCommand reads those tables back as the procedure's result sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Npgsql;

namespace TSqlStandIn
{
    public static partial class TSqlTranslator
    {
        /// <summary>The procedure being translated: its declared variables and the result sets written so far.</summary>
        sealed class ProcedureContext
        {
            public readonly List<string> Declarations = new List<string>();
            public int Results;
        }

        [ThreadStatic]
        static ProcedureContext mProcedure;

        /// <summary>CREATE PROCEDURE / CREATE PROC / ALTER PROCEDURE.</summary>
        static bool isCreateProcedure(List<Token> pTokens)
        {
            int lFirst = next(pTokens, 0);
            if (lFirst >= pTokens.Count || !(pTokens[lFirst].Is("CREATE") || pTokens[lFirst].Is("ALTER"))) return false;
            int lSecond = next(pTokens, lFirst + 1);
            return lSecond < pTokens.Count && (pTokens[lSecond].Is("PROCEDURE") || pTokens[lSecond].Is("PROC"));
        }

        /// <summary>CREATE PROCEDURE name @p type, … AS [BEGIN] statements [END] as a PL/pgSQL function of the same name.</summary>
        static string createProcedure(List<Token> pTokens)
        {
            int lIndex = next(pTokens, next(pTokens, next(pTokens, 0) + 1) + 1);
            string lName = pTokens[lIndex].Value;
            lIndex = next(pTokens, lIndex + 1);
            if (lIndex < pTokens.Count && pTokens[lIndex].IsSymbol("(")) lIndex++;

            // the parameters, up to AS
            List<string> lParameters = new List<string>();
            Dictionary<string, string> lPositions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<Token> lCurrent = new List<Token>();
            int lDepth = 0;
            for (; lIndex < pTokens.Count; lIndex++)
            {
                Token t = pTokens[lIndex];
                if (lDepth == 0 && (t.Is("AS") || (t.IsSymbol(",")) || (t.IsSymbol(")") && pTokens[next(pTokens, lIndex + 1)].Is("AS"))))
                {
                    if (lCurrent.Any(c => c.Kind == Kind.Parameter))
                    {
                        Token lParameter = lCurrent.First(c => c.Kind == Kind.Parameter);
                        string lText = String.Concat(lCurrent.SkipWhile(c => c != lParameter).Skip(1)).Trim();
                        int lDefault = lText.IndexOf('=');
                        // SQL Server lets a parameter with a default come before one without.
                        // PostgreSQL refuses a function in which an input parameter without a
                        // default follows one with a default.
                        if (lDefault >= 0) lText = lText.Substring(0, lDefault).Trim() + " DEFAULT " + lText.Substring(lDefault + 1).Trim();
                        lParameters.Add(lParameter.Value.TrimStart('@') + " " + lText);
                        lPositions[lParameter.Value] = "$" + lParameters.Count;
                    }
                    lCurrent.Clear();
                    if (t.Is("AS")) break;
                    continue;
                }
                if (t.IsSymbol("(")) lDepth++;
                else if (t.IsSymbol(")")) lDepth--;
                lCurrent.Add(t);
            }

            // the body: parameters by position, variables as quoted names, without the outer BEGIN … END
            List<Token> lBody = new List<Token>();
            foreach (Token t in pTokens.Skip(lIndex + 1))
            {
                string lPosition;
                if (t.Kind == Kind.Parameter)
                {
                    lBody.Add(new Token(Kind.Word, lPositions.TryGetValue(t.Value, out lPosition) ? lPosition : "\"" + t.Value.ToLowerInvariant() + "\""));
                }
                else
                {
                    lBody.Add(t);
                }
            }
            int lBegin = next(lBody, 0);
            if (lBegin < lBody.Count && lBody[lBegin].Is("BEGIN"))
            {
                int lEnd = previous(lBody, lBody.Count);
                while (lEnd > lBegin && lBody[lEnd].IsSymbol(";")) lEnd = previous(lBody, lEnd);
                lBody = lBody.GetRange(lBegin + 1, lEnd - lBegin - 1);
            }

            mProcedure = new ProcedureContext();
            try
            {
                int lStatement = 0;
                StringBuilder lStatements = new StringBuilder();
                writeStatements(lBody, ref lStatement, lStatements, false);
                lParameters.Add("OUT tsql_results integer");
                // Where a variable and a column share a name, use_column lets the column win. In
                // SQL Server the @ keeps the two apart.
                return "CREATE OR REPLACE FUNCTION " + lName + "(" + String.Join(", ", lParameters) + ") LANGUAGE plpgsql AS $tsql$ "
                    + "#variable_conflict use_column\n"
                    + (mProcedure.Declarations.Count == 0 ? "" : "DECLARE " + String.Join(" ", mProcedure.Declarations) + " ")
                    + "BEGIN tsql_results := 0; " + lStatements + "END $tsql$";
            }
            finally
            {
                mProcedure = null;
            }
        }

        /// <summary>
        /// One statement of a procedure's body: DECLARE goes to the function's declarations, SET @v = … becomes an
        /// assignment, and a SELECT is kept as the next result set. Outside a procedure the statement is unchanged.
        /// </summary>
        static string procedureStatement(string pStatement)
        {
            if (mProcedure == null) return pStatement;
            if (pStatement.StartsWith("DECLARE ", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string lVariable in splitTopLevel(pStatement.Substring(8)))
                {
                    int lValue = lVariable.IndexOf('=');
                    string lDeclaration = System.Text.RegularExpressions.Regex.Replace(lVariable.Trim(), @"^(\S+)\s+AS\s+", "$1 ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    lValue = lDeclaration.IndexOf('=');
                    mProcedure.Declarations.Add((lValue < 0 ? lDeclaration : lDeclaration.Substring(0, lValue).Trim() + " := " + lDeclaration.Substring(lValue + 1).Trim()) + ";");
                }
                return "NULL";
            }
            if (pStatement.StartsWith("SET \"@", StringComparison.OrdinalIgnoreCase))
            {
                int lValue = pStatement.IndexOf('=');
                return pStatement.Substring(4, lValue - 4).Trim() + " := " + pStatement.Substring(lValue + 1).Trim();
            }
            if (pStatement.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase) || pStatement.StartsWith("WITH ", StringComparison.OrdinalIgnoreCase))
            {
                int lResult = ++mProcedure.Results;
                // This table lasts until the session ends, whereas SQL Server hands a procedure's
                // rows to the caller and keeps nothing.
                return "DROP TABLE IF EXISTS tsql_result_" + lResult + "; CREATE TEMP TABLE tsql_result_" + lResult + " AS " + pStatement
                    + "; tsql_results := " + lResult;
            }
            return pStatement;
        }

        #region Batches with variables

        /// <summary>A batch that DECLAREs variables (and may loop with WHILE).</summary>
        static bool isDeclareBatch(List<Token> pTokens)
        {
            int lFirst = next(pTokens, 0);
            return lFirst < pTokens.Count && pTokens[lFirst].Is("DECLARE");
        }

        /// <summary>
        /// A batch with variables runs as a procedure of the session (pg_temp.tsql_batch, the command's parameters
        /// written in) that is called at once; TSqlCommand reads its result sets back as for a procedure. A SELECT
        /// that a loop repeats keeps the last pass's rows.
        /// </summary>
        static string declareBatch(List<Token> pTokens, NpgsqlParameterCollection pParameters)
        {
            string lBody = inlineParameters(pTokens, pParameters);
            string lFunction = createProcedure(tokenize("CREATE PROCEDURE tsql_batch AS BEGIN " + lBody + " END"));
            return lFunction.Replace("CREATE OR REPLACE FUNCTION tsql_batch(", "CREATE OR REPLACE FUNCTION pg_temp.tsql_batch(") + "; SELECT * FROM pg_temp.tsql_batch()";
        }

        /// <summary>WHILE condition statement-or-block as a PL/pgSQL loop.</summary>
        static void writeWhile(List<Token> pTokens, ref int pIndex, StringBuilder pOut)
        {
            int lStart = ++pIndex;
            int lDepth = 0;
            for (; pIndex < pTokens.Count; pIndex++)
            {
                Token t = pTokens[pIndex];
                if (t.IsSymbol("(")) lDepth++;
                else if (t.IsSymbol(")")) lDepth--;
                else if (lDepth == 0 && t.Kind == Kind.Word && (t.Is("BEGIN") || (mStatementStarts.Contains(t.Value.ToUpperInvariant()) && !t.Is("SELECT")))) break;
            }
            pOut.Append("WHILE ").Append(String.Concat(pTokens.GetRange(lStart, pIndex - lStart)).Trim()).Append(" LOOP ");
            writeBranch(pTokens, ref pIndex, pOut);
            pOut.Append(" END LOOP; ");
        }

        #endregion

        /// <summary>WITH name AS (… name …): a common table expression that reads itself is WITH RECURSIVE in PostgreSQL.</summary>
        static List<Token> recursiveWith(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("WITH")) continue;
                int lName = next(pTokens, i + 1);
                if (lName >= pTokens.Count || pTokens[lName].Kind != Kind.Word || pTokens[lName].Is("RECURSIVE")) continue;
                bool lRecursive = false;
                int lIndex = lName;
                while (lIndex < pTokens.Count && pTokens[lIndex].Kind == Kind.Word)
                {
                    string lCte = pTokens[lIndex].Value;
                    int lAs = next(pTokens, lIndex + 1);
                    if (lAs < pTokens.Count && pTokens[lAs].IsSymbol("(")) lAs = next(pTokens, closeParen(pTokens, lAs));
                    int lOpen = next(pTokens, lAs + 1);
                    if (lAs >= pTokens.Count || !pTokens[lAs].Is("AS") || lOpen >= pTokens.Count || !pTokens[lOpen].IsSymbol("(")) break;
                    int lClose = closeParen(pTokens, lOpen);
                    lRecursive |= pTokens.GetRange(lOpen, lClose - lOpen).Any(t => t.Is(lCte));
                    int lComma = next(pTokens, lClose);
                    if (lComma >= pTokens.Count || !pTokens[lComma].IsSymbol(",")) break;
                    lIndex = next(pTokens, lComma + 1);
                }
                if (lRecursive)
                {
                    pTokens.Insert(i + 1, new Token(Kind.Word, " RECURSIVE"));
                }
            }
            return pTokens;
        }

        /// <summary>
        /// CASE … THEN 1 … ELSE bitColumn END: SQL Server takes the literal 0 or 1 as the other branches' type (bit),
        /// PostgreSQL wants one type; a bare 0 or 1 result beside a result that is not a literal is written untyped ('1').
        /// </summary>
        static List<Token> caseLiterals(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("CASE")) continue;
                List<List<int>> lResults = new List<List<int>>();
                List<int> lCurrent = null;
                int lDepth = 0, lCase = 0;
                for (int j = i + 1; j < pTokens.Count; j++)
                {
                    Token t = pTokens[j];
                    if (t.IsSymbol("(")) lDepth++;
                    else if (t.IsSymbol(")")) lDepth--;
                    else if (t.Is("CASE")) lCase++;
                    else if (t.Is("END") && lCase > 0) { lCase--; if (lCurrent != null) lCurrent.Add(j); continue; }
                    if (lDepth == 0 && lCase == 0 && (t.Is("WHEN") || t.Is("THEN") || t.Is("ELSE") || t.Is("END")))
                    {
                        lCurrent = t.Is("THEN") || t.Is("ELSE") ? new List<int>() : null;
                        if (lCurrent != null) lResults.Add(lCurrent);
                        if (t.Is("END")) break;
                        continue;
                    }
                    if (lCurrent != null && t.Kind != Kind.Space) lCurrent.Add(j);
                }
                Func<List<int>, bool> lBit = R => R.Count == 1 && pTokens[R[0]].Kind == Kind.Number && (pTokens[R[0]].Value == "0" || pTokens[R[0]].Value == "1");
                Func<List<int>, bool> lNull = R => R.Count == 1 && pTokens[R[0]].Is("NULL");
                if (lResults.Any(lBit) && lResults.Any(R => !lBit(R) && !lNull(R)))
                {
                    foreach (List<int> lResult in lResults.Where(lBit))
                    {
                        pTokens[lResult[0]] = new Token(Kind.Text, "'" + pTokens[lResult[0]].Value + "'");
                    }
                }
            }
            return pTokens;
        }

        /// <summary>
        /// T-SQL runs SELECT … FROM … SELECT … DROP … as separate statements without semicolons: within a batch that
        /// SELECTs, each further top-level SELECT, DROP, INSERT, UPDATE or DELETE (not after UNION, ALL, EXCEPT,
        /// INTERSECT) begins a new statement.
        /// </summary>
        static List<Token> splitSelects(List<Token> pTokens)
        {
            int lDepth = 0;
            bool lSelecting = false;
            for (int i = 0; i < pTokens.Count; i++)
            {
                Token t = pTokens[i];
                if (t.IsSymbol("(")) { lDepth++; continue; }
                if (t.IsSymbol(")")) { lDepth--; continue; }
                if (lDepth != 0) continue;
                if (t.IsSymbol(";")) { lSelecting = false; continue; }
                if (t.Kind != Kind.Word) continue;
                int p = previous(pTokens, i);
                bool lFirst = p < 0 || pTokens[p].IsSymbol(";");
                if (lFirst)
                {
                    lSelecting = t.Is("SELECT");
                    continue;
                }
                if (lSelecting && (t.Is("SELECT") || t.Is("DROP") || t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE"))
                    && !(pTokens[p].Is("UNION") || pTokens[p].Is("ALL") || pTokens[p].Is("EXCEPT") || pTokens[p].Is("INTERSECT")))
                {
                    pTokens.Insert(i, new Token(Kind.Symbol, ";"));
                    i++;
                    lSelecting = t.Is("SELECT");
                }
            }
            return pTokens;
        }

        /// <summary>#name, a temporary table of the session: SELECT … INTO #name makes it (TEMP), the rest name it.</summary>
        static List<Token> tempTables(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                Token t = pTokens[i];
                if (t.Kind != Kind.Word || !t.Value.StartsWith("#") || t.Value.StartsWith("##") || t.Value.Length < 2) continue;
                string lName = "tsql_temp_" + t.Value.Substring(1);
                int p = previous(pTokens, i);
                bool lCreated = p >= 0 && pTokens[p].Is("INTO") && !(previous(pTokens, p) >= 0 && pTokens[previous(pTokens, p)].Is("INSERT"));
                // SQL Server drops a #table made in a procedure when the procedure ends, but a
                // TEMP table here lasts until the session ends.
                pTokens[i] = new Token(Kind.Word, (lCreated ? "TEMP " : "") + lName);
            }
            return pTokens;
        }

        /// <summary>The parts of a list separated by commas outside parentheses.</summary>
        static List<string> splitTopLevel(string pList)
        {
            List<string> lParts = new List<string>();
            int lDepth = 0, lStart = 0;
            for (int i = 0; i < pList.Length; i++)
            {
                if (pList[i] == '(') lDepth++;
                else if (pList[i] == ')') lDepth--;
                else if (pList[i] == ',' && lDepth == 0)
                {
                    lParts.Add(pList.Substring(lStart, i - lStart));
                    lStart = i + 1;
                }
            }
            lParts.Add(pList.Substring(lStart));
            return lParts;
        }
    }
}
