using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.utilities;

public static class SQLiteUtilities
{
    /// <summary>
    /// Builds the connection string from the path and the open mode, which defaults to read-only,
    /// then opens it. The open connection is handed back undisposed, so the caller must dispose it.
    /// Any failure, including a failed open, is logged with dbPath and yields null, so callers must
    /// null-check the result.
    /// </summary>
    public static async Task<SqliteConnection?> ConnectToDatabaseAsync(string dbPath, SqliteOpenMode openMode = SqliteOpenMode.ReadOnly)
    {
        try
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = dbPath,
                Mode = openMode
            };

            var connection = new SqliteConnection(connectionStringBuilder.ToString());

            await connection.OpenAsync();

            return connection;
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "dbPath", dbPath } });
            return null;
        }
    }

    public static async Task<IEnumerable<string>> GetTableNamesAsync(SqliteConnection connection)
    {
        if (connection == null || connection.State != ConnectionState.Open)
            return Enumerable.Empty<string>();

        try
        {
            // type='table' leaves out indexes, views and triggers. SQLite's own tables such as
            // sqlite_sequence are also of type 'table' and so appear in the list.
            using (var command = new SqliteCommand(@"SELECT name FROM sqlite_master WHERE type='table'", connection))
            {
                using (SqliteDataReader reader = await command.ExecuteReaderAsync())
                {
                    var tableNames = new List<string>();
                    while (await reader.ReadAsync())
                    {
                        // NULL names are skipped rather than read, because GetString on a NULL
                        // value would throw.
                        if (await reader.IsDBNullAsync(0))
                            continue;
                        var tableName = reader.GetString(0);
                        if (tableName != null) 
                            tableNames.Add(tableName);
                    }
                    return tableNames;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, such as a locked or corrupt file, gives an empty list, so callers
            // cannot tell an error from a database with no tables.
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource } });
            return Enumerable.Empty<string>();
        }
    }

    public static bool IsTablePresent(string tableName, SqliteConnection connection)
    {
        if (string.IsNullOrWhiteSpace(tableName) || connection == null || connection.State != ConnectionState.Open)
            return false;

        try
        {
            // The name is bound as a parameter rather than spliced into the SQL, so it needs no
            // quoting here.
            using (var command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@tableName", connection))
            {
                command.Parameters.AddWithValue("@tableName", tableName);
                object result = command.ExecuteScalar();
                if (result == null)
                    return false;

                // count(*) comes back as an integer object, and its text form is parsed. For
                // example, 1 gives true and 0 gives false, and a result that does not parse also
                // ends as false.
                if (int.TryParse(result.ToString(), out var count) && count > 0)
                    return true;
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName } });
        }
        return false;
    }

    public static async Task<bool> IsTablePresentAsync(string tableName, SqliteConnection connection)
    {
        if (string.IsNullOrWhiteSpace(tableName) || connection == null || connection.State != ConnectionState.Open)
            return false;

        try
        {
            // Same query and result rules as IsTablePresent, run through ExecuteScalarAsync.
            using (var command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@tableName", connection))
            {
                command.Parameters.AddWithValue("@tableName", tableName);
                var result = await command.ExecuteScalarAsync();
                if (result == null)
                    return false;

                if (int.TryParse(result.ToString(), out var count) && count > 0)
                    return true;
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName } });
            return false;
        }
        return false;
    }

    public static bool AreColumnsPresent(SqliteConnection connection, string tableName, params string[] columns)
    {
        if (connection == null || connection.State != System.Data.ConnectionState.Open || string.IsNullOrWhiteSpace(tableName) || columns == null)
            return false;

        int foundColumns = 0;
        try
        {
            using (var tableCommand = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection))
            {
                using (var reader = tableCommand.ExecuteReader())
                {
                    if (!reader.HasRows)
                        return columns.Length == 0; // If there are no columns to check and no rows, consider it successful

                    int columnOrdinal = reader.GetOrdinal("name");
                    if (columnOrdinal == -1) 
                        return false; // Column 'name' should always exist in PRAGMA

                    while (reader.Read())
                    {
                        string columnName = reader.GetString(columnOrdinal);
                        if (columns.Any(c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase)))
                        {
                            foundColumns++;
                        }
                    }
                }
            }
            return foundColumns == columns.Length;
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName } });
            return false;
        }
    }

    /// <summary>
    /// Without the HasRows check, a missing table reads zero rows, so foundColumns 0 equals
    /// columns.Length only for an empty request. That gives the same result as the synchronous
    /// version, and NULL names are skipped before GetString.
    /// </summary>
    public static async Task<bool> AreColumnsPresentAsync(SqliteConnection connection, string tableName, params string[] columns)
    {
        if (connection == null || connection.State != ConnectionState.Open || string.IsNullOrWhiteSpace(tableName) || columns == null)
            return false;

        try
        {
            using var tableCommand = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection);
            using var reader = await tableCommand.ExecuteReaderAsync();

            int columnOrdinal = reader.GetOrdinal("name");
            if (columnOrdinal == -1) 
                return false; // Column 'name' should always exist in PRAGMA

            int foundColumns = 0;
            while (await reader.ReadAsync())
            {
                if (await reader.IsDBNullAsync(columnOrdinal))
                    continue; // Skip if the column is empty

                string columnName = reader.GetString(columnOrdinal);
                if (columnName != null)
                    if (columns.Any(c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase)))
                    {
                        foundColumns++;
                    }
            }
            return foundColumns == columns.Length;
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName } });
            return false;
        }
    }

    /// <summary>
    /// Returns true at the first table column whose name equals columnName under default ordinal,
    /// case-sensitive comparison: "ID" does not match a column "id" here, though it does in
    /// IsColumnPresentAsync. tableName is not checked for blank, and a null name is quoted as an
    /// empty identifier.
    /// </summary>
    public static bool IsColumnPresent(string columnName, string tableName, SqliteConnection connection)
    {
        if (connection == null || connection.State != ConnectionState.Open)
            return false;

        try
        {
            using (var command = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        int nameColumn = reader.GetOrdinal("name");
                        if (nameColumn < 0)
                            return false; // Column 'name' not found in PRAGMA results

                        while (reader.Read())
                        {
                            if (string.Equals(reader.GetString(nameColumn), columnName))
                                return true;
                        }
                    }
                    reader.Close();
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName }, { "columnName", columnName } });
        }

        return false;
    }

    /// <summary>
    /// Unlike IsColumnPresent, the match ignores case, and NULL names are skipped. Errors are
    /// logged and give false, just as a column that is absent does.
    /// </summary>
    public static async Task<bool> IsColumnPresentAsync(string columnName, string tableName, SqliteConnection connection)
    {
        if (connection == null || connection.State != ConnectionState.Open)
            return false;

        try
        {
            using (var command = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection))
            {
                using (var reader = await command.ExecuteReaderAsync())
                {
                    int nameColumn = reader.GetOrdinal("name");
                    if (nameColumn < 0) 
                        return false; // Column 'name' not found in PRAGMA results

                    while (await reader.ReadAsync())
                    {
                        if (await reader.IsDBNullAsync(nameColumn))
                            continue; // Skip if the column is empty
                        var colName = reader.GetString(nameColumn);
                        if (colName != null && string.Equals(colName, columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName }, { "columnName", columnName } });
        }

        return false;
    }

    /// <summary>
    /// Among the columns starting with columnName, this picks the one whose remaining suffix parses
    /// to the largest int. The bare name counts only until a numbered one is seen. With columnName
    /// "data" and columns data, data2, data10, database: data is held first, then data2 (2), then
    /// data10 (10). The suffix "base" fails to parse, so the result is data10. No match at all
    /// gives null.
    /// </summary>
    public static async Task<string?> GetHighestNumberedColumnAsync(string columnName, string tableName, SqliteConnection? connection)
    {
        if (connection == null || connection.State != System.Data.ConnectionState.Open)
            return null;

        try
        {
            using (var command = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection))
            {
                using (var reader = await command.ExecuteReaderAsync())
                {
                    int nameColumn = reader.GetOrdinal("name");
                    if (nameColumn < 0) return null; // Column 'name' not found in PRAGMA results

                    int highestNumber = -1;
                    string? highestColumnName = null;
                    while (reader.Read())
                    {
                        if (await reader.IsDBNullAsync(nameColumn))
                            continue; // Skip if the column is empty
                        var colName = reader.GetString(nameColumn);
                        if (colName != null && colName.StartsWith(columnName))
                        {
                            // The bare name is taken only while no number has been seen. Arriving
                            // later, its empty suffix fails int.TryParse and it is ignored. Any
                            // numbered column, even data0 (0 > -1), replaces it.
                            if (columnName == colName && highestNumber == -1)
                            {
                                highestColumnName = colName;
                                continue;
                            }
                            // The suffix is whatever follows the prefix, so a suffix like "-1"
                            // parses to -1 but never beats the starting value of -1.
                            if (int.TryParse(colName.Substring(columnName.Length), out int number) && highestNumber < number)
                            {
                                highestNumber = number;
                                highestColumnName = colName;
                            }
                        }
                    }
                    return highestColumnName;
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName }, { "columnName", columnName } });
            return null;
        }
    }

    public static async Task<string?[]> GetNumberedColumnsWithNameAsync(string columnName, string tableName, SqliteConnection connection)
    {
        if (connection == null || connection.State != System.Data.ConnectionState.Open)
            return [];

        try
        {
            using (var command = new SqliteCommand("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")", connection))
            {
                using (var reader = await command.ExecuteReaderAsync())
                {
                    int nameColumn = reader.GetOrdinal("name");
                    if (nameColumn < 0) return []; // Column 'name' not found in PRAGMA results

                    var numberedColumns = new List<string>();
                    while (reader.Read())
                    {
                        if (await reader.IsDBNullAsync(nameColumn))
                            continue; // Skip if the column is empty
                        var colName = reader.GetString(nameColumn);
                        if (colName != null && colName.StartsWith(columnName))
                        {
                            if (columnName == colName || int.TryParse(colName.Substring(columnName.Length), out int number))
                            {
                                numberedColumns.Add(colName);
                            }
                        }
                    }
                    numberedColumns.Reverse();
                    return numberedColumns.ToArray();
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>() { { "connection", connection.DataSource }, { "tableName", tableName }, { "columnName", columnName } });
            // Unlike the other schema methods, this one rethrows after logging, so callers see
            // database errors as exceptions rather than an empty array.
            throw;
        }
    }

    public static bool IsFieldPresent(string fieldName, string tableName, SqliteConnection connection)
    {
        if (string.IsNullOrWhiteSpace(fieldName) || string.IsNullOrWhiteSpace(tableName) || connection == null || connection.State != ConnectionState.Open)
            return false;

        // LIMIT 0 returns no rows, but the reader still exposes the result's column names. There
        // is no try here, so an error for a missing table reaches the caller, and the Contains
        // check is case-sensitive.
        using (var command = new SqliteCommand("SELECT * FROM " + QuoteIdentifier(tableName) + " LIMIT 0", connection))
        {
            using (var reader = command.ExecuteReader())
            {
                List<string> columnNames = ColumnNamesInReader(reader);
                return columnNames.Contains(fieldName);
            }
        }
    }

    /// <summary>
    /// Returns the result column names in ordinal order, 0 to FieldCount - 1, including duplicates
    /// from joins.
    /// </summary>
    public static List<string> GetFieldNames(SqliteDataReader reader)
    {
        var fieldNames = new List<string>();
        var fieldCount = reader.FieldCount;
        for (int i = 0; i < fieldCount; i++)
        {
            fieldNames.Add(reader.GetName(i));
        }
        return fieldNames;
    }

    /// <summary>
    /// Maps any exception from the name lookup to -1, so callers can test for a missing column with
    /// a plain comparison.
    /// </summary>
    public static int GetColumnOrdinal(string columnName, SqliteDataReader reader)
    {
        try
        {
            return reader.GetOrdinal(columnName);
        }
        catch (SqliteException)
        {
            return -1;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>
    /// Gives null both for a NULL value and for an ArgumentException during lookup or read. Other
    /// exceptions reach the caller.
    /// </summary>
    public static string? GetString(string fieldName, SqliteDataReader reader)
    {
        try
        {
            int ordinal = reader.GetOrdinal(fieldName);
            return ordinal >= 0 && !reader.IsDBNull(ordinal) 
                ? reader.GetString(ordinal) 
                : null;
        } 
        catch (ArgumentException)
        { }
        return null;
    }
    /// <summary>
    /// Unlike GetString, every exception is swallowed, so any failure reads as null.
    /// </summary>
    public static async Task<string?> GetStringAsync(string fieldName, SqliteDataReader reader)
    {
        try
        {
            int ordinal = reader.GetOrdinal(fieldName);
            return ordinal < 0 || await reader.IsDBNullAsync(ordinal) 
                ? null 
                : reader.GetString(ordinal);
        }
        catch (ArgumentException) 
        { }
        catch (Exception)
        { }
        return null;
    }
    /// <summary>
    /// Returns 0 for a missing column, a NULL value or any exception, so a stored 0 cannot be told
    /// from an absent value.
    /// </summary>
    public static int GetInt(string fieldName, SqliteDataReader reader)
    {
        try
        {
            int ordinal = reader.GetOrdinal(fieldName);
            return ordinal >= 0 && !reader.IsDBNull(ordinal)
                ? reader.GetInt32(ordinal)
                : 0;
        }
        catch (ArgumentException)
        { 
            return 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }
    public static async Task<int> GetIntAsync(string fieldName, SqliteDataReader reader)
    {
        try
        {
            int ordinal = reader.GetOrdinal(fieldName);
            return ordinal < 0 || await reader.IsDBNullAsync(ordinal)
                ? 0
                : reader.GetInt32(ordinal);
        }
        catch (ArgumentException)
        {
            return 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Tries the names in order and returns the first non-NULL value as an int. With
    /// ["count","total"], where count is NULL and total is 5, it returns 5. It returns null only if
    /// every name is unresolvable or NULL, and an exception from GetInt32 reaches the caller.
    /// </summary>
    public static async Task<int?> GetFirstIntValueAsync(IEnumerable<string> columnNames, SqliteDataReader reader)
    {
        foreach (var columnName in columnNames)
        {
            // A column that cannot be resolved gives -1 and is skipped.
            int ordinal = GetColumnOrdinal(columnName, reader);
            if (ordinal != -1)
            {
                if (await reader.IsDBNullAsync(ordinal))
                    continue; // Skip if the column is empty
                return reader.GetInt32(ordinal);
            }
        }
        return null;
    }

    /// <summary>
    /// There is no try block here: exceptions from the name lookup or the read reach the caller,
    /// while a NULL value reads as 0.0.
    /// </summary>
    public static double GetDouble(string fieldName, SqliteDataReader reader)
    {
        int ordinal = reader.GetOrdinal(fieldName);
        return ordinal < 0 || reader.IsDBNull(ordinal)
            ? 0.0
            : reader.GetDouble(ordinal);
    }

    public static async Task<double> GetDoubleAsync(string fieldName, SqliteDataReader reader)
    {
        int ordinal = reader.GetOrdinal(fieldName);
        return ordinal < 0 || await reader.IsDBNullAsync(ordinal)
            ? 0.0
            : reader.GetDouble(ordinal);
    }

    /// <summary>
    /// Same rules as GetDouble: NULL gives 0, and lookup or read errors reach the caller.
    /// </summary>
    public static float GetFloat(string fieldName, SqliteDataReader reader)
    {
        int ordinal = reader.GetOrdinal(fieldName);
        return ordinal < 0 || reader.IsDBNull(ordinal)
            ? 0
            : reader.GetFloat(ordinal);
    }

    public static async Task<float> GetFloatAsync(string fieldName, SqliteDataReader reader)
    {
        int ordinal = reader.GetOrdinal(fieldName);
        return ordinal < 0 || await reader.IsDBNullAsync(ordinal)
            ? 0
            : reader.GetFloat(ordinal);
    }

    public static List<string> ColumnNamesInReader(SqliteDataReader reader)
    { 
        try
        {
            // Each row of the schema table describes one result column. A missing or non-string
            // ColumnName becomes "", so positions stay aligned with ordinals. Any exception gives
            // null.
            var columnNames = reader.GetSchemaTable()!.Rows.Cast<DataRow>() // select rows
                .Select(r => r)
                .Select(f => f["ColumnName"] as string ?? "") // select the column name
                .ToList();

            return columnNames;
        } catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// SQLite rewrites "X REGEXP Y" as a call regexp(Y, X), so a is the pattern and b is the text
    /// being tested. For example, name REGEXP '^a' matches "Alice" because the match ignores case.
    /// A NULL subject is tested as an empty string. Each connection must register this before
    /// running a query that uses REGEXP.
    /// </summary>
    public static void RegisterRegexFunction(this SqliteConnection connection)
    {
        // Bool REGEXP(Match a?, BigString b)
        // -> IsMatch(b, a) as there is no capture support in Sqlite
        connection.CreateFunction("REGEXP", (string a, string? b) => Regex.IsMatch(b ?? string.Empty, a, RegexOptions.IgnoreCase), isDeterministic: false);
    }

    /// <summary>
    /// Wraps the name in double quotes and doubles any quote inside it, so my"tbl becomes "my""tbl"
    /// and cannot end the identifier early. A null name becomes "".
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
