/*
 * Tests a store that keeps named DataTables in a JSON file, using a fresh temp folder for each
 * test instance. Every store comes from NewStore, which declares one "history" table with three
 * columns at the same path. One store writes and a second store on that path reads back, so each
 * check covers a real reload from disk. Dispose removes the folder and everything in it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MelrerexAppFramework;
using Xunit;

namespace LanbeTix.Tests
{
    public class MelrerexDataStoreTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives each test instance its own folder, so no test sees another test's
        /// file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lanbetix-tests-" + Guid.NewGuid().ToString("N"));

        private string DataPath => Path.Combine(_folder, "LanbeTix", "lanbetix.json");

        /// <summary>
        /// Each call builds a separate store on the same path, which is how the tests check loading
        /// from disk.
        /// </summary>
        private MelrerexDataStore NewStore() => new MelrerexDataStore(
            DataPath,
            new Dictionary<string, IEnumerable<string>> { ["history"] = new[] { "DosyaAdi", "Islem", "BoyutFark" } });

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void SavedRowsComeBackInANewStore()
        {
            var store = NewStore();
            var table = store.GetTable("history");
            var row = table.NewRow();
            row["_id"] = "1";
            row["_created"] = "2026-12-11 10:00";
            row["DosyaAdi"] = "kedi.png";
            row["Islem"] = "Format Dönüştürme";
            table.Rows.Add(row);
            store.Save();

            // The row is read through a second store, so it can only come from what Save wrote.
            var back = Assert.Single(NewStore().GetTable("history").Rows.Cast<DataRow>());

            Assert.Equal("kedi.png", back["DosyaAdi"]);
            Assert.Equal("Format Dönüştürme", back["Islem"]);
            Assert.Equal("2026-12-11 10:00", back["_created"]);
            // BoyutFark was never set, so it should come back empty as DBNull.
            Assert.Equal(DBNull.Value, back["BoyutFark"]);
        }

        [Fact]
        public void MissingFileGivesEmptyTablesWithTheirColumns()
        {
            var table = NewStore().GetTable("history");

            Assert.Empty(table.Rows);
            // The three underscore fields are expected first, followed by the declared columns in
            // order.
            Assert.Equal(new[] { "_id", "_created", "_updated", "DosyaAdi", "Islem", "BoyutFark" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void ModulesAndColumnsNoLongerDefinedAreSkippedOnLoad()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataPath)!);
            // The file holds an undeclared table "old" and an undeclared column "Eski", and only
            // the known data should load.
            File.WriteAllText(DataPath, "{\"old\":[{\"_id\":\"9\"}],\"history\":[{\"_id\":\"1\",\"Eski\":\"x\",\"DosyaAdi\":\"a.jpg\"}]}");

            var back = Assert.Single(NewStore().GetTable("history").Rows.Cast<DataRow>());

            Assert.Equal("a.jpg", back["DosyaAdi"]);
        }
    }
}
