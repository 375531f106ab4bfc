// Stand-in for SQL Server: turns the T-SQL that the product sends into PostgreSQL text. Statements are rewritten
// token by token; what PostgreSQL lacks as syntax but can have as a function or operator is installed by install.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;

namespace TSqlStandIn
{
    public static partial class TSqlTranslator
    {
        enum Kind { Word, Number, Text, Quoted, Symbol, Space, Parameter }

        sealed class Token
        {
            public Kind Kind;
            public string Value;
            public Token(Kind pKind, string pValue) { Kind = pKind; Value = pValue; }
            public bool Is(string pWord) { return Kind == Kind.Word && String.Equals(Value, pWord, StringComparison.OrdinalIgnoreCase); }
            public bool IsSymbol(string pSymbol) { return Kind == Kind.Symbol && Value == pSymbol; }
            public override string ToString() { return Value; }
        }

        /// <summary>
        /// Mapped types do not always keep SQL Server's limits: tinyint becomes smallint, so a
        /// column takes negative values and values up to 32767 where SQL Server refuses anything
        /// outside 0 to 255.
        /// </summary>
        static readonly Dictionary<string, string> mTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "nvarchar", "varchar" }, { "nchar", "char" }, { "ntext", "text" }, { "datetime", "timestamp" },
            { "datetime2", "timestamp" }, { "smalldatetime", "timestamp" }, { "uniqueidentifier", "uuid" },
            { "tinyint", "smallint" }, { "money", "numeric(19,4)" }, { "smallmoney", "numeric(10,4)" }, { "bit", "boolean" },
            { "varbinary", "bytea" }
        };

        static readonly HashSet<string> mPlainTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "int", "bigint", "smallint", "varchar", "char", "text", "decimal", "numeric", "float", "real", "date", "time", "image"
        };

        static readonly string[] mStatementStarts = { "SELECT", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "ALTER", "CREATE", "DROP", "SET", "DECLARE", "IF", "BEGIN" };

        /// <summary>PostgreSQL text for a T-SQL batch; a batch with IF becomes a DO block, with the parameters written in.</summary>
        public static string Translate(string pSql, NpgsqlParameterCollection pParameters)
        {
            List<Token> lTokens = rewrite(tokenize(pSql));
            lTokens = tempTables(splitSelects(caseLiterals(recursiveWith(limitTops(lTokens)))));
            if (isCreateProcedure(lTokens))
            {
                return createProcedure(lTokens);
            }
            if (isDeclareBatch(lTokens))
            {
                return declareBatch(lTokens, pParameters);
            }
            if (Enumerable.Range(0, lTokens.Count).Any(i => isControlIf(lTokens, i)))
            {
                int lIndex = 0;
                StringBuilder lBody = new StringBuilder();
                writeStatements(lTokens, ref lIndex, lBody, false);
                string lBlock = "DO $tsql$ BEGIN " + lBody + " END $tsql$";
                return inlineParameters(tokenize(lBlock), pParameters);
            }
            return String.Concat(lTokens.Select(t => t.Value.StartsWith("PERFORM ") ? "SELECT " + t.Value.Substring(8) : t.Value));
        }

        static readonly HashSet<string> mObjectWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLE", "DATABASE", "INDEX", "VIEW", "COLUMN", "FUNCTION", "CONSTRAINT", "TRIGGER", "PROCEDURE", "PROC", "SCHEMA", "TYPE", "SEQUENCE"
        };

        /// <summary>IF that begins a statement, not the IF of DROP TABLE IF EXISTS and the like.</summary>
        static bool isControlIf(List<Token> pTokens, int pIndex)
        {
            if (!pTokens[pIndex].Is("IF")) return false;
            int p = previous(pTokens, pIndex);
            return p < 0 || !mObjectWords.Contains(pTokens[p].Value);
        }

        #region Tokens

        static List<Token> tokenize(string pSql)
        {
            List<Token> lTokens = new List<Token>();
            int i = 0;
            while (i < pSql.Length)
            {
                char c = pSql[i];
                int lStart = i;
                if (Char.IsWhiteSpace(c))
                {
                    while (i < pSql.Length && Char.IsWhiteSpace(pSql[i])) i++;
                    lTokens.Add(new Token(Kind.Space, " "));
                }
                else if (c == '-' && i + 1 < pSql.Length && pSql[i + 1] == '-')
                {
                    while (i < pSql.Length && pSql[i] != '\n') i++;
                    lTokens.Add(new Token(Kind.Space, " "));
                }
                else if (c == '/' && i + 1 < pSql.Length && pSql[i + 1] == '*')
                {
                    int lEnd = pSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = lEnd < 0 ? pSql.Length : lEnd + 2;
                    lTokens.Add(new Token(Kind.Space, " "));
                }
                else if (c == '$' && pSql.IndexOf("$tsql$", i, StringComparison.Ordinal) == i)
                {
                    i += 6;
                    lTokens.Add(new Token(Kind.Symbol, "$tsql$"));
                }
                else if (c == '\'')
                {
                    i++;
                    while (i < pSql.Length)
                    {
                        if (pSql[i] == '\'' && i + 1 < pSql.Length && pSql[i + 1] == '\'') { i += 2; continue; }
                        if (pSql[i] == '\'') { i++; break; }
                        i++;
                    }
                    lTokens.Add(new Token(Kind.Text, pSql.Substring(lStart, i - lStart)));
                }
                else if (c == '[' || c == '"')
                {
                    char lClose = c == '[' ? ']' : '"';
                    int lEnd = pSql.IndexOf(lClose, i + 1);
                    if (lEnd < 0) lEnd = pSql.Length - 1;
                    lTokens.Add(new Token(Kind.Quoted, pSql.Substring(i + 1, lEnd - i - 1)));
                    i = lEnd + 1;
                }
                else if (c == '@' || c == '#' || Char.IsLetter(c) || c == '_')
                {
                    i++;
                    while (i < pSql.Length && (Char.IsLetterOrDigit(pSql[i]) || pSql[i] == '_' || pSql[i] == '@' || pSql[i] == '#' || pSql[i] == '$')) i++;
                    string lWord = pSql.Substring(lStart, i - lStart);
                    lTokens.Add(new Token(c == '@' && !lWord.StartsWith("@@") ? Kind.Parameter : Kind.Word, lWord));
                }
                else if (Char.IsDigit(c) || (c == '.' && i + 1 < pSql.Length && Char.IsDigit(pSql[i + 1])))
                {
                    while (i < pSql.Length && (Char.IsDigit(pSql[i]) || pSql[i] == '.')) i++;
                    lTokens.Add(new Token(Kind.Number, pSql.Substring(lStart, i - lStart)));
                    // Cash-up: T-SQL reads "=2AND" as "=2 AND"; PostgreSQL needs the space
                    bool lExponent = i + 1 < pSql.Length && (pSql[i] == 'e' || pSql[i] == 'E') && (Char.IsDigit(pSql[i + 1]) || pSql[i + 1] == '-' || pSql[i + 1] == '+');
                    if (i < pSql.Length && Char.IsLetter(pSql[i]) && !lExponent) lTokens.Add(new Token(Kind.Space, " "));
                }
                else
                {
                    string lTwo = i + 1 < pSql.Length ? pSql.Substring(i, 2) : "";
                    if (lTwo == "<>" || lTwo == ">=" || lTwo == "<=" || lTwo == "!=" || lTwo == "::")
                    {
                        lTokens.Add(new Token(Kind.Symbol, lTwo));
                        i += 2;
                    }
                    else
                    {
                        lTokens.Add(new Token(Kind.Symbol, c.ToString()));
                        i++;
                    }
                }
            }
            return lTokens;
        }

        static IEnumerable<Token> significant(List<Token> pTokens)
        {
            return pTokens.Where(t => t.Kind != Kind.Space);
        }

        /// <summary>Index of the next token that is not white space, or the count.</summary>
        static int next(List<Token> pTokens, int pIndex)
        {
            while (pIndex < pTokens.Count && pTokens[pIndex].Kind == Kind.Space) pIndex++;
            return pIndex;
        }

        static int previous(List<Token> pTokens, int pIndex)
        {
            pIndex--;
            while (pIndex >= 0 && pTokens[pIndex].Kind == Kind.Space) pIndex--;
            return pIndex;
        }

        /// <summary>Index just past the parenthesis that closes the one opening at pIndex.</summary>
        static int closeParen(List<Token> pTokens, int pIndex)
        {
            int lDepth = 0;
            for (int i = pIndex; i < pTokens.Count; i++)
            {
                if (pTokens[i].IsSymbol("(")) lDepth++;
                else if (pTokens[i].IsSymbol(")") && --lDepth == 0) return i + 1;
            }
            return pTokens.Count;
        }

        #endregion

        #region Rewrites

        static List<Token> rewrite(List<Token> pTokens)
        {
            List<Token> lOut = new List<Token>();
            List<Token> lWords = significant(pTokens).ToList();
            bool lDefinition = Enumerable.Range(1, Math.Max(0, lWords.Count - 1)).Any(i => lWords[i].Is("TABLE") && (lWords[i - 1].Is("CREATE") || lWords[i - 1].Is("ALTER")));
            for (int i = 0; i < pTokens.Count; i++)
            {
                Token t = pTokens[i];
                int n = next(pTokens, i + 1);
                Token lNext = n < pTokens.Count ? pTokens[n] : null;
                if (t.Kind == Kind.Quoted)
                {
                    if (t.Value.Equals("dbo", StringComparison.OrdinalIgnoreCase) && lNext != null && lNext.IsSymbol("."))
                    {
                        i = n;
                        continue;
                    }
                    t = mTypes.ContainsKey(t.Value) || mPlainTypes.Contains(t.Value)
                        ? new Token(Kind.Word, t.Value)
                        : new Token(Kind.Word, "\"" + t.Value.ToLowerInvariant() + "\"");
                }
                if (t.Kind == Kind.Word && t.Value.Equals("N", StringComparison.Ordinal) && i + 1 < pTokens.Count && pTokens[i + 1].Kind == Kind.Text)
                {
                    continue;
                }
                if (t.Kind != Kind.Word)
                {
                    if (t.IsSymbol("(") && lNext != null && lNext.Is("NOLOCK"))
                    {
                        i = closeParen(pTokens, i) - 1;
                        continue;
                    }
                    lOut.Add(t);
                    continue;
                }
                string lWord = t.Value.ToUpperInvariant();
                if (lWord == "DBO" && lNext != null && lNext.IsSymbol("."))
                {
                    i = n;
                    continue;
                }
                if (lWord == "WITH" && lNext != null && lNext.IsSymbol("("))
                {
                    int lInner = next(pTokens, n + 1);
                    int lAfter = lInner < pTokens.Count ? next(pTokens, lInner + 1) : pTokens.Count;
                    // Dropping the NOLOCK hint changes how rows are read: SQL Server may then read
                    // uncommitted rows, while PostgreSQL never does, because it treats READ
                    // UNCOMMITTED as READ COMMITTED.
                    if (lInner < pTokens.Count && (pTokens[lInner].Is("NOLOCK") || (lDefinition && lAfter < pTokens.Count && pTokens[lAfter].IsSymbol("="))))
                    {
                        i = closeParen(pTokens, n) - 1;
                        continue;
                    }
                }
                if ((lWord == "ON" || lWord == "TEXTIMAGE_ON") && lNext != null && (lNext.Is("PRIMARY") || (lNext.Kind == Kind.Quoted && lNext.Value.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase))))
                {
                    i = n;
                    continue;
                }
                if (lDefinition && (lWord == "CLUSTERED" || lWord == "NONCLUSTERED" || lWord == "ASC"))
                {
                    continue;
                }
                // Unlike SQL Server, the seed and increment inside IDENTITY(…) are skipped here,
                // so each identity column starts at 1 and steps by 1.
                if (lWord == "IDENTITY" && lNext != null && lNext.IsSymbol("("))
                {
                    lOut.Add(new Token(Kind.Word, "GENERATED BY DEFAULT AS IDENTITY"));
                    i = closeParen(pTokens, n) - 1;
                    continue;
                }
                // Unlike SCOPE_IDENTITY, lastval() returns the last value that any sequence
                // produced in the session. That includes a value made by a trigger's insert, which
                // SCOPE_IDENTITY leaves out.
                if ((lWord == "SCOPE_IDENTITY" || lWord == "@@IDENTITY") )
                {
                    lOut.Add(new Token(Kind.Word, "lastval()"));
                    if (lNext != null && lNext.IsSymbol("(")) i = closeParen(pTokens, n) - 1;
                    continue;
                }
                // day-end: SQL Server takes an explicit key only under SET IDENTITY_INSERT; PostgreSQL's identity (BY DEFAULT) takes it anyway
                if (lWord == "SET" && lNext != null && lNext.Is("IDENTITY_INSERT"))
                {
                    int lSwitch = next(pTokens, next(pTokens, n + 1) + 1);
                    int lEnd = next(pTokens, lSwitch + 1);
                    i = lEnd < pTokens.Count && pTokens[lEnd].IsSymbol(";") ? lEnd : lSwitch;
                    continue;
                }
                // COALESCE and ISNULL do not type their result the same way: SQL Server's ISNULL
                // takes the type of its first argument, while COALESCE takes the type that ranks
                // highest among all its arguments.
                if (lWord == "ISNULL")
                {
                    lOut.Add(new Token(Kind.Word, "COALESCE"));
                    continue;
                }
                // key statistics: COUNT and SUM of whole numbers give int, as in SQL Server (install.sql)
                if ((lWord == "COUNT" || lWord == "SUM") && lNext != null && lNext.IsSymbol("("))
                {
                    lOut.Add(new Token(Kind.Word, "tsql_" + lWord.ToLowerInvariant()));
                    continue;
                }
                // ILIKE always matches without regard to case, while SQL Server's LIKE follows the
                // collation of what it compares. Under a case-sensitive collation the two give
                // different rows.
                if (lWord == "LIKE")
                {
                    lOut.Add(new Token(Kind.Word, "ILIKE"));
                    continue;
                }
                if ((lWord == "DATEADD" || lWord == "DATEDIFF" || lWord == "DATEPART" || lWord == "DATENAME") && lNext != null && lNext.IsSymbol("("))
                {
                    int lUnit = next(pTokens, n + 1);
                    lOut.Add(t);
                    lOut.Add(new Token(Kind.Symbol, "("));
                    lOut.Add(new Token(Kind.Text, "'" + pTokens[lUnit].Value.ToLowerInvariant() + "'"));
                    i = lUnit;
                    continue;
                }
                string lType;
                int p = previous(pTokens, i);
                bool lAfterDot = p >= 0 && pTokens[p].IsSymbol(".");
                if (!lAfterDot && (lNext == null || !lNext.IsSymbol(".")) && mTypes.TryGetValue(lWord, out lType))
                {
                    lOut.Add(new Token(Kind.Word, lType));
                    // The length is dropped for every varbinary(n), so bytea accepts a value of
                    // any length where SQL Server would reject a longer one.
                    if (lNext != null && lNext.IsSymbol("(") && (lWord == "VARBINARY" || pTokens[next(pTokens, n + 1)].Is("MAX")))
                    {
                        i = closeParen(pTokens, n) - 1;
                    }
                    continue;
                }
                if (lDefinition && lWord == "IMAGE" && p >= 0 && (pTokens[p].Kind == Kind.Word || pTokens[p].Kind == Kind.Quoted))
                {
                    lOut.Add(new Token(Kind.Word, "bytea"));
                    continue;
                }
                if (lWord == "EXEC" || lWord == "EXECUTE")
                {
                    // EXEC proc a, b  ->  PERFORM proc(a, b)
                    int lName = next(pTokens, i + 1);
                    int lEnd = lName + 1;
                    while (lEnd < pTokens.Count && !pTokens[lEnd].IsSymbol(";") && !pTokens[lEnd].Is("END")) lEnd++;
                    lOut.Add(new Token(Kind.Word, "PERFORM " + pTokens[lName].Value + "("));
                    lOut.AddRange(rewrite(pTokens.GetRange(lName + 1, lEnd - lName - 1)));
                    lOut.Add(new Token(Kind.Symbol, ")"));
                    i = lEnd - 1;
                    continue;
                }
                lOut.Add(t);
            }
            return lOut;
        }

        /// <summary>SELECT TOP n … becomes SELECT … LIMIT n, the LIMIT closing the same query.</summary>
        static List<Token> limitTops(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("TOP")) continue;
                int p = previous(pTokens, i);
                if (p < 0 || !(pTokens[p].Is("SELECT") || pTokens[p].Is("DISTINCT"))) continue;
                int lCount = next(pTokens, i + 1);
                int lAfterCount = lCount + 1;
                string lLimit = pTokens[lCount].Value;
                if (pTokens[lCount].IsSymbol("("))
                {
                    lAfterCount = closeParen(pTokens, lCount);
                    lLimit = String.Concat(pTokens.GetRange(lCount, lAfterCount - lCount));
                }
                pTokens.RemoveRange(i, lAfterCount - i);
                int lDepth = 0, lCase = 0, j = i;
                for (; j < pTokens.Count; j++)
                {
                    Token t = pTokens[j];
                    if (t.IsSymbol("(")) lDepth++;
                    else if (t.IsSymbol(")") && --lDepth < 0) break;
                    else if (lDepth == 0 && (t.IsSymbol(";") || t.Is("UNION") || t.Is("ELSE") && lCase == 0)) break;
                    else if (t.Is("CASE")) lCase++;
                    else if (t.Is("END") && lCase-- == 0) break;
                }
                pTokens.Insert(j, new Token(Kind.Word, " LIMIT " + lLimit + " "));
            }
            return pTokens;
        }

        #endregion

        #region IF batches

        /// <summary>Writes PL/pgSQL statements up to the END (or ELSE) that closes the block, or the end of the batch.</summary>
        static void writeStatements(List<Token> pTokens, ref int pIndex, StringBuilder pOut, bool pSingle)
        {
            while (true)
            {
                pIndex = next(pTokens, pIndex);
                while (pIndex < pTokens.Count && pTokens[pIndex].IsSymbol(";")) pIndex = next(pTokens, pIndex + 1);
                if (pIndex >= pTokens.Count || pTokens[pIndex].Is("END") || pTokens[pIndex].Is("ELSE")) return;
                if (isControlIf(pTokens, pIndex))
                {
                    writeIf(pTokens, ref pIndex, pOut);
                }
                else if (pTokens[pIndex].Is("WHILE"))
                {
                    writeWhile(pTokens, ref pIndex, pOut);
                }
                else if (pTokens[pIndex].Is("BEGIN"))
                {
                    pIndex++;
                    writeStatements(pTokens, ref pIndex, pOut, false);
                    pIndex++;   // END
                }
                else
                {
                    int lDepth = 0, lCase = 0;
                    int lStart = pIndex;
                    for (; pIndex < pTokens.Count; pIndex++)
                    {
                        Token t = pTokens[pIndex];
                        if (t.IsSymbol("(")) lDepth++;
                        else if (t.IsSymbol(")")) lDepth--;
                        else if (lDepth > 0) continue;
                        else if (t.IsSymbol(";") || (t.Is("ELSE") && lCase == 0) || (isControlIf(pTokens, pIndex) && pIndex > lStart)) break;
                        else if (t.Is("CASE")) lCase++;
                        else if (t.Is("END") && lCase-- == 0) break;
                    }
                    pOut.Append(procedureStatement(String.Concat(pTokens.GetRange(lStart, pIndex - lStart)).Trim())).Append("; ");
                }
                if (pSingle) return;
            }
        }

        static void writeIf(List<Token> pTokens, ref int pIndex, StringBuilder pOut)
        {
            int lStart = ++pIndex;
            int lDepth = 0;
            for (; pIndex < pTokens.Count; pIndex++)
            {
                Token t = pTokens[pIndex];
                if (t.IsSymbol("(")) lDepth++;
                else if (t.IsSymbol(")")) lDepth--;
                else if (lDepth == 0 && t.Kind == Kind.Word && mStatementStarts.Contains(t.Value.ToUpperInvariant()) && !t.Is("SELECT") && !isControlIf(pTokens, pIndex)) break;
                else if (lDepth == 0 && t.Is("SELECT") && pIndex > lStart) break;
            }
            pOut.Append("IF ").Append(String.Concat(pTokens.GetRange(lStart, pIndex - lStart)).Trim()).Append(" THEN ");
            writeBranch(pTokens, ref pIndex, pOut);
            int lElse = next(pTokens, pIndex);
            while (lElse < pTokens.Count && pTokens[lElse].IsSymbol(";")) lElse = next(pTokens, lElse + 1);
            if (lElse < pTokens.Count && pTokens[lElse].Is("ELSE"))
            {
                pIndex = lElse + 1;
                pOut.Append(" ELSE ");
                writeBranch(pTokens, ref pIndex, pOut);
            }
            pOut.Append(" END IF; ");
        }

        static void writeBranch(List<Token> pTokens, ref int pIndex, StringBuilder pOut)
        {
            pIndex = next(pTokens, pIndex);
            if (pIndex < pTokens.Count && pTokens[pIndex].Is("BEGIN"))
            {
                pIndex++;
                writeStatements(pTokens, ref pIndex, pOut, false);
                pIndex++;   // END
            }
            else
            {
                writeStatements(pTokens, ref pIndex, pOut, true);
            }
        }

        /// <summary>A DO block takes no parameters: each @name is written in as a literal.</summary>
        static string inlineParameters(List<Token> pTokens, NpgsqlParameterCollection pParameters)
        {
            StringBuilder lOut = new StringBuilder();
            foreach (Token t in pTokens)
            {
                if (t.Kind == Kind.Parameter && pParameters != null)
                {
                    NpgsqlParameter lParameter = pParameters.FirstOrDefault(p => p.ParameterName.TrimStart('@').Equals(t.Value.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                    if (lParameter != null)
                    {
                        lOut.Append(literal(lParameter.Value));
                        continue;
                    }
                }
                lOut.Append(t.Kind == Kind.Quoted ? "\"" + t.Value + "\"" : t.Value);
            }
            pParameters?.Clear();
            return lOut.ToString();
        }

        static string literal(object pValue)
        {
            if (pValue == null || pValue is DBNull) return "NULL";
            if (pValue is bool) return (bool)pValue ? "TRUE" : "FALSE";
            if (pValue is DateTime) return "'" + ((DateTime)pValue).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'::timestamp";
            if (pValue is IFormattable && !(pValue is Enum)) return ((IFormattable)pValue).ToString(null, CultureInfo.InvariantCulture);
            return "'" + pValue.ToString().Replace("'", "''") + "'";
        }

        #endregion
    }
}
