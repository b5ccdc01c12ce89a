// Stand-in for SQL Server Compact 3.5's query engine: turns the SQL CE statements LINQ to SQL writes
// into SQLite statements (TOP, APPLY, CONVERT, @@IDENTITY, IDENTITY and rowversion columns, FOREIGN KEY).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private static readonly Regex Token = new Regex(@"\[[^\]]*\]|N?'(?:[^']|'')*'|@@?\w+|\w+|<>|<=|>=|!=|\S");

        public static string ToSqlite(string sql, SqliteCommand command)
        {
            var pos = 0;
            var statement = Parse(Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList(), ref pos);
            if (Is(statement, 0, "CREATE") && Is(statement, 1, "TABLE")) return CreateTable(statement);
            if (Is(statement, 0, "ALTER") && statement.Any(t => Is(t, "FOREIGN"))) return AddForeignKey(statement, command);
            var applied = new Dictionary<string, List<object>>();
            Translate(statement, applied, true);
            return Text(Substitute(statement, applied));
        }

        /// <summary>Nests each parenthesized part as a list of its own.</summary>
        private static List<object> Parse(List<string> tokens, ref int pos)
        {
            var list = new List<object>();
            while (pos < tokens.Count)
            {
                var t = tokens[pos++];
                if (t == "(") list.Add(Parse(tokens, ref pos));
                else if (t == ")") break;
                else list.Add(t.StartsWith("N'") ? t.Substring(1) : t == "@@IDENTITY" ? "last_insert_rowid()" : t);
            }
            return list;
        }

        private static bool Is(object item, string word)
        {
            return item is string && string.Equals((string)item, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Is(List<object> list, int i, string word)
        {
            return i < list.Count && Is(list[i], word);
        }

        private static string Text(List<object> list)
        {
            return string.Join(" ", list.Select(i => i is string ? (string)i : "(" + Text((List<object>)i) + ")"));
        }

        private static List<List<object>> Split(List<object> list)
        {
            var parts = new List<List<object>> { new List<object>() };
            foreach (var item in list)
            {
                if (Is(item, ",")) parts.Add(new List<object>());
                else parts.Last().Add(item);
            }
            return parts;
        }

        private static void Translate(List<object> list, Dictionary<string, List<object>> applied, bool outermost)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] is List<object>) Translate((List<object>)list[i], applied, false);
                // CONVERT(type, x) is CAST(x AS type); ids and binaries keep their bytes.
                if (Is(list[i], "CONVERT") && i + 1 < list.Count && list[i + 1] is List<object>)
                {
                    var args = (List<object>)list[i + 1];
                    var comma = args.FindIndex(a => Is(a, ","));
                    var type = args.Take(comma).ToList();
                    var value = args.Skip(comma + 1).ToList();
                    var keep = new[] { "UniqueIdentifier", "rowversion", "Binary", "VarBinary", "Image" }.Any(w => Is(type, 0, w));
                    list[i] = keep ? "" : "CAST";
                    list[i + 1] = keep ? value : value.Concat(new object[] { "AS" }).Concat(type).ToList();
                }
                // OUTER APPLY over a one-row query: its column becomes a scalar subquery.
                if ((Is(list[i], "OUTER") || Is(list[i], "CROSS")) && Is(list, i + 1, "APPLY"))
                {
                    Translate((List<object>)list[i + 2], applied, false);
                    applied[(string)list[i + 4]] = (List<object>)list[i + 2];
                    list.RemoveRange(i, 5);
                    i--;
                }
            }
            if (!Is(list, 0, "SELECT")) return;
            var top = Is(list, 1, "TOP") ? 1 : Is(list, 1, "DISTINCT") && Is(list, 2, "TOP") ? 2 : 0;
            object limit = null;
            if (top > 0)
            {
                limit = list[top + 1];
                list.RemoveRange(top, 2);
            }
            // Rows come in store order (insertion order) unless the query orders them.
            var from = list.FindIndex(t => Is(t, "FROM"));
            if ((outermost || limit != null) && from > 0 && list[from + 1] is string && Is(list, from + 2, "AS") && !list.Any(t => Is(t, "ORDER") || Is(t, "GROUP") || Is(t, "UNION")))
            {
                list.AddRange(new object[] { "ORDER", "BY", list[from + 3], ".", "rowid" });
            }
            if (limit != null) list.AddRange(new[] { "LIMIT", limit });
        }

        private static List<object> Substitute(List<object> list, Dictionary<string, List<object>> applied)
        {
            var result = new List<object>();
            for (var i = 0; i < list.Count; i++)
            {
                List<object> query;
                if (list[i] is string && applied.TryGetValue((string)list[i], out query) && Is(list, i + 1, "."))
                {
                    result.Add(Substitute(query, applied));
                    i += 2;
                }
                else result.Add(list[i] is List<object> ? Substitute((List<object>)list[i], applied) : list[i]);
            }
            return result;
        }

        /// <summary>
        /// IDENTITY makes the column SQLite's rowid; a rowversion gets a new value on insert (its
        /// default) and on every update (a trigger). Text compares ignoring case, as in SQL CE.
        /// </summary>
        private static string CreateTable(List<object> statement)
        {
            var table = (string)statement[2];
            var columns = Split((List<object>)statement[3]);
            var identity = columns.Any(c => c.Any(t => Is(t, "IDENTITY")));
            var sql = new List<string>();
            var defs = new List<string>();
            // NOCASE, added below to NVarChar, NChar and NText columns, folds only ASCII letters,
            // where SQL Server Compact ignores case for other letters too.
            foreach (var c in columns)
            {
                // Any IDENTITY seed and increment are dropped, so ids start at 1 and step by 1
                // whatever SQL Server Compact would have used.
                if (c.Any(t => Is(t, "IDENTITY"))) defs.Add(c[0] + " INTEGER PRIMARY KEY AUTOINCREMENT");
                else if (Is(c, 0, "CONSTRAINT") && c.Any(t => Is(t, "PRIMARY")) && identity) continue;
                else if (Is(c, 1, "rowversion"))
                {
                    // Versions here are random 8 bytes, so unlike SQL Server Compact's rowversion,
                    // which grows across the database with each change, they say nothing about
                    // order of change.
                    defs.Add(Text(c) + " DEFAULT (randomblob(8))");
                    sql.Add(string.Format("CREATE TRIGGER [{0}_version] AFTER UPDATE ON [{0}] FOR EACH ROW WHEN NEW.{1} IS OLD.{1} BEGIN UPDATE [{0}] SET {1} = randomblob(8) WHERE rowid = NEW.rowid; END",
                        table.Trim('[', ']'), c[0]));
                }
                else defs.Add(Text(c) + (new[] { "NVarChar", "NChar", "NText" }.Any(w => Is(c, 1, w)) ? " COLLATE NOCASE" : ""));
            }
            sql.Insert(0, "CREATE TABLE " + table + " (" + string.Join(", ", defs) + ")");
            return string.Join(";\n", sql);
        }

        /// <summary>SQLite takes foreign keys only in CREATE TABLE, so the table is made again with it.</summary>
        private static string AddForeignKey(List<object> statement, SqliteCommand command)
        {
            var table = (string)statement[2];
            var constraint = Text(statement.Skip(statement.FindIndex(t => Is(t, "CONSTRAINT"))).ToList());
            string create = null;
            var triggers = new List<string>();
            using (var schema = new SqliteCommand("SELECT type, sql FROM sqlite_master WHERE tbl_name = @table AND sql IS NOT NULL", command.Connection, command.Transaction))
            {
                schema.Parameters.AddWithValue("@table", table.Trim('[', ']'));
                using (var reader = schema.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.GetString(0) == "table") create = reader.GetString(1);
                        else triggers.Add(reader.GetString(1));
                    }
                }
            }
            create = create.Substring(0, create.LastIndexOf(')')) + ", " + constraint + ")";
            return string.Join(";\n", new[] { "CREATE TEMP TABLE [fk_copy] AS SELECT * FROM " + table, "DROP TABLE " + table, create,
                "INSERT INTO " + table + " SELECT * FROM [fk_copy]", "DROP TABLE [fk_copy]" }.Concat(triggers));
        }
    }
}
