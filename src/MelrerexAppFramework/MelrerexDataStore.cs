/*
 * Keeps one string-typed DataTable per module key in memory and mirrors them to a single JSON
 * file. The constructor builds the empty tables from the given column lists, then loads saved rows
 * from the file if it exists. Save writes every table back in the same shape: table key to a list
 * of column-to-value objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MelrerexAppFramework
{
    // The modules' tables and the JSON file they are kept in; no WPF here.
    public class MelrerexDataStore
    {
        private readonly string _path;
        private readonly Dictionary<string, DataTable> _tables = new Dictionary<string, DataTable>();

        /// <summary>
        /// Columns come only from tableColumns, never from the file, so the file cannot add tables
        /// or columns.
        /// </summary>
        public MelrerexDataStore(string path, IDictionary<string, IEnumerable<string>> tableColumns)
        {
            _path = path;
            foreach (var (key, columns) in tableColumns)
            {
                var table = new DataTable(key);
                // Every table starts with _id, _created and _updated; a field key equal to one of
                // these, or repeated, makes Columns.Add throw.
                foreach (var column in new[] { "_id", "_created", "_updated" }.Concat(columns))
                {
                    table.Columns.Add(column, typeof(string));
                }
                _tables[key] = table;
            }

            // A missing file just leaves all tables empty.
            if (!File.Exists(_path))
            {
                return;
            }
            // A file containing JSON null deserializes to null, which the next line treats as an
            // empty file.
            var saved = JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, string?>>>>(File.ReadAllText(_path));
            foreach (var (key, rows) in saved ?? new Dictionary<string, List<Dictionary<string, string?>>>())
            {
                // Saved tables whose key no longer has a module are skipped, and the next Save
                // drops them from the file.
                if (!_tables.TryGetValue(key, out var table))
                {
                    continue;
                }
                foreach (var values in rows)
                {
                    var row = table.NewRow();
                    foreach (var (column, value) in values)
                    {
                        // Unknown saved columns are ignored; columns absent from a saved row stay
                        // DBNull.
                        if (table.Columns.Contains(column))
                        {
                            // JSON null becomes DBNull, which Save turns back into null, so empty
                            // values round-trip.
                            row[column] = (object?)value ?? DBNull.Value;
                        }
                    }
                    table.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that had no column list.
        /// </summary>
        public DataTable GetTable(string key) => _tables[key];

        public void Save()
        {
            var data = _tables.ToDictionary(
                t => t.Key,
                t => t.Value.Rows.Cast<DataRow>()
                    .Select(row => t.Value.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] as string))
                    .ToList());
            // Creates the data folder on first save; the full path makes this work for relative
            // paths too.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            File.WriteAllText(_path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
