/*
 * Exercises SettingsManager's XML persistence. Each test registers keys with Add calls; Save
 * writes them to the path plus ".xml", and Load reads them back into a new manager that registered
 * the same keys with defaults. The cases cover a round trip of every value kind, keys that only
 * one side knows, a bare file name with a null string, and the errors for a duplicate or unknown
 * key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SavingLibrary;
using Xunit;

namespace LibraryTests
{
    public class SettingsManagerTests
    {
        /// <summary>
        /// Each test instance gets its own GUID folder under the temp path; the name has no
        /// extension, and the tests read the file at this path plus ".xml".
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config");

        [Fact]
        public void SavedValuesOfEachKindComeBackThroughLoad()
        {
            var when = new DateTime(2026, 12, 13, 10, 30, 15);
            var saved = new SettingsManager(path);
            saved.AddInt("int", 42);
            saved.AddBool("bool", true);
            saved.AddString("string", "text");
            saved.AddDateTime("date", when);
            saved.AddDouble("double", 2.5);
            saved.AddIntArray("ints", new[] { 1, 2, 3 });
            saved.AddBoolArray("bools", new[] { true, false });
            // The empty middle string checks that an empty array element survives and is not
            // dropped.
            saved.AddStringArray("strings", new[] { "a", "", "c" });
            saved.AddDateTimeArray("dates", new[] { when, when.AddDays(1) });
            saved.AddDoubleArray("doubles", new[] { 0.5, 1.5 });
            saved.AddDictionary("dictionary", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
            saved.Save();

            // Each key is registered with a default of the same type that differs from the saved
            // value, so a passing assert shows that Load replaced it.
            var loaded = new SettingsManager(path);
            loaded.AddInt("int", 0);
            loaded.AddBool("bool", false);
            loaded.AddString("string", "");
            loaded.AddDateTime("date", DateTime.MinValue);
            loaded.AddDouble("double", 0);
            loaded.AddIntArray("ints", new int[0]);
            loaded.AddBoolArray("bools", new bool[0]);
            loaded.AddStringArray("strings", new string[0]);
            loaded.AddDateTimeArray("dates", new DateTime[0]);
            loaded.AddDoubleArray("doubles", new double[0]);
            loaded.AddDictionary("dictionary", new Dictionary<string, string>());
            loaded.Load();

            Assert.Equal(42, (int)loaded.Get("int"));
            Assert.True((bool)loaded.Get("bool"));
            Assert.Equal("text", (string)loaded.Get("string"));
            Assert.Equal(when, (DateTime)loaded.Get("date"));
            Assert.Equal(2.5, (double)loaded.Get("double"));
            Assert.Equal(new[] { 1, 2, 3 }, (int[])loaded.Get("ints"));
            Assert.Equal(new[] { true, false }, (bool[])loaded.Get("bools"));
            Assert.Equal(new[] { "a", "", "c" }, (string[])loaded.Get("strings"));
            Assert.Equal(new[] { when, when.AddDays(1) }, (DateTime[])loaded.Get("dates"));
            Assert.Equal(new[] { 0.5, 1.5 }, (double[])loaded.Get("doubles"));
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, (Dictionary<string, string>)loaded.Get("dictionary"));
        }

        [Fact]
        public void LoadAndSaveKeepWhatTheyWereNotGiven()
        {
            var first = new SettingsManager(path);
            first.AddString("known", "saved");
            first.AddString("other", "kept in the file");
            first.Save();

            var second = new SettingsManager(path);
            second.AddString("known", "default");
            second.AddInt("new", 7);
            // Load overwrites "known" and leaves "new" at its default, which the file lacks. By
            // the last assert, Save also keeps "other", which this manager never registered.
            second.Load();
            second.Save();

            Assert.Equal("saved", (string)second.Get("known"));
            Assert.Equal(7, (int)second.Get("new"));
            var keys = XDocument.Load(path + ".xml").Root.Elements("setting").Select(e => (string)e.Attribute("key"));
            // The order shows that entries already in the file keep their place and new keys are
            // added after them.
            Assert.Equal(new[] { "known", "other", "new" }, keys);
        }

        [Fact]
        public void ABareFileNameAndANullStringAreSavedAndLoaded()
        {
            // A bare file name lies in the current folder.
            var bare = "config-" + Guid.NewGuid().ToString("N");
            try
            {
                var saved = new SettingsManager(bare);
                // A null string is saved and must come back as null, not as the default or as an
                // empty string.
                saved.AddString("cleared", null);
                saved.Save();

                var loaded = new SettingsManager(bare);
                loaded.AddString("cleared", "default");
                loaded.Load();
                Assert.Null((string)loaded.Get("cleared"));
            }
            finally
            {
                // The file is written in the current folder, so it is removed here even when an
                // assert fails.
                File.Delete(bare + ".xml");
            }
        }

        [Fact]
        public void ADuplicateAddOrAnUnknownKeyThrowsWithTheResourceText()
        {
            var manager = new SettingsManager(path);
            manager.AddBool("flag", true);

            var duplicate = Assert.Throws<ArgumentException>(() => manager.AddBool("flag", false));
            // The message is compared with its unformatted {0} placeholder, and the key comes back
            // as ParamName.
            Assert.StartsWith("This {0} already exists in the dictionary.", duplicate.Message);
            Assert.Equal("flag", duplicate.ParamName);

            var unknown = Assert.Throws<ArgumentException>(() => manager.EditString("missing", "x"));
            Assert.StartsWith("This {0} does not exist in the dictionary.", unknown.Message);
            // Get on an unregistered key throws the same exception type as EditString.
            Assert.Throws<ArgumentException>(() => manager.Get("missing"));
        }
    }
}
