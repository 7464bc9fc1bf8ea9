/*
 * Keeps named settings in memory as text tagged with a type label, and persists only the text to
 * an XML file of setting elements under a config root. Callers register each key with an Add
 * method, which sets its type and starting value; Edit methods replace both text and type; Load
 * copies stored text into keys already registered; Get parses the text back by its label. Because
 * the file holds no type, a key must be added before Load can fill it, and Save writes every
 * registered key, updating a matching setting element or appending a new one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SavingLibrary
{
    public class SettingsManager
    {
        /// <summary>
        /// Maps each registered key to its text and type label; only Add creates entries, while
        /// Edit and Load change entries already present.
        /// </summary>
        Dictionary<string, SaveObject> list;
        string path;

        public SettingsManager(string fullFilePath)
        {
            list = new Dictionary<string, SaveObject>();
            // The extension is always appended, so "prefs" gives "prefs.xml" and "prefs.xml" gives
            // "prefs.xml.xml".
            path = fullFilePath + ".xml";
            checkFileExists();
        }

        private void checkFileExists()
        {
            // The folder is created before the file check because Save and Load both assume the
            // file exists. A bare file name lies in the current folder.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (!File.Exists(path))
            {
                // A new file holds only an empty config root, so a first Load finds nothing and
                // every key keeps the value given to Add.
                XDocument config = new XDocument(
                    new XElement("config")
                );
                config.Save(path);
            }
        }

        public void AddInt(string key, int value)
        {
            // Add fails for a key already registered, whatever type it was added as; the
            // ArgumentException carries the key as its parameter name, and the matching Edit
            // method is the way to change an existing key.
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            list.Add(key, new SaveObject(value.ToString(), "int"));
        }

        public void AddBool(string key, bool value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // bool.ToString writes "True" or "False", which Convert.ToBoolean and bool.Parse in
            // Get both read back.
            list.Add(key, new SaveObject(value.ToString(), "bool"));
        }

        public void AddString(string key, string value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // A null string is kept as null, and Get then returns null for this key.
            list.Add(key, new SaveObject(value, "string"));
        }

        public void AddDateTime(string key, DateTime value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // The round-trip format keeps fractions of a second and the kind.
            list.Add(key, new SaveObject(value.ToString("o"), "DateTime"));
        }

        public void AddDouble(string key, double value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            list.Add(key, new SaveObject(value.ToString(), "double"));
        }

        public void AddIntArray(string key, int[] value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // Elements are joined with the three-character separator "%£*", so {1, 2, 3} is stored
            // as "1%£*2%£*3"; an empty array gives an empty string, which Get turns back into an
            // empty array.
            list.Add(key, new SaveObject(string.Join("%£*", value), "intArray"));
        }

        public void AddBoolArray(string key, bool[] value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            list.Add(key, new SaveObject(string.Join("%£*", value), "boolArray"));
        }

        public void AddStringArray(string key, string[] value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // Get splits string arrays without dropping empty entries, so {"a", "", "b"} reads
            // back intact, but an empty array reads back as one empty string, and an element
            // holding the separator would come back as two.
            list.Add(key, new SaveObject(string.Join("%£*", value), "stringArray"));
        }

        public void AddDateTimeArray(string key, DateTime[] value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // Each element uses the round-trip format, matching what Get parses with RoundtripKind
            // for every piece of a DateTimeArray.
            list.Add(key, new SaveObject(string.Join("%£*", value.Select(x => x.ToString("o"))), "DateTimeArray"));
        }

        public void AddDoubleArray(string key, double[] value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            list.Add(key, new SaveObject(string.Join("%£*", value), "doubleArray"));
        }


        public void AddDictionary(string key, Dictionary<string, string> value)
        {
            if (list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Already_Exists, key);
            }

            // Entries are written as key=value, so a dictionary with a mapped to 1 and b to 2 is
            // stored as "a=1%£*b=2", in the dictionary's enumeration order.
            list.Add(key, new SaveObject(string.Join("%£*", value.Select(x => x.Key + "=" + x.Value)), "stringDictionary"));
        }

        public void EditInt(string key, int value)
        {
            // Edit fails for a key that was never added; the ArgumentException carries the key as
            // its parameter name.
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = value.ToString();
            // Edit methods overwrite the type label as well, so a key added with AddInt and then
            // changed with EditString is returned by Get as a string.
            tempObj.type = "int";
        }

        public void EditBool(string key, bool value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = value.ToString();
            tempObj.type = "bool";
        }

        public void EditString(string key, string value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = value;
            tempObj.type = "string";
        }

        public void EditDateTime(string key, DateTime value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = value.ToString("o");
            tempObj.type = "DateTime";
        }

        public void EditDouble(string key, double value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = value.ToString();
            tempObj.type = "double";
        }

        public void EditIntArray(string key, int[] value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value);
            tempObj.type = "intArray";
        }

        public void EditBoolArray(string key, bool[] value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value);
            tempObj.type = "boolArray";
        }

        public void EditStringArray(string key, string[] value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value);
            tempObj.type = "stringArray";
        }

        public void EditDateTimeArray(string key, DateTime[] value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value.Select(x => x.ToString("o")));
            tempObj.type = "DateTimeArray";
        }

        public void EditDoubleArray(string key, double[] value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value);
            tempObj.type = "doubleArray";
        }

        public void EditDictionary(string key, Dictionary<string, string> value)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }

            SaveObject tempObj = list[key];
            tempObj.value = string.Join("%£*", value.Select(x => x.Key + "=" + x.Value));
            tempObj.type = "stringDictionary";
        }

        /// <summary>
        /// Replaces only the text and keeps the type label set by Add or Edit, so text read from
        /// the file is parsed by that label when Get is called. The indexer throws for an
        /// unregistered key, which is why Load checks first.
        /// </summary>
        private void LoadItem(string key, string newValue)
        {
            SaveObject tempObj = list[key];
            tempObj.value = newValue;
        }


        /// <summary>
        /// Callers take the result as the type that was added; it is dynamic, so that conversion
        /// is made at run time. Conversion errors from bad stored text surface here rather than at Load.
        /// </summary>
        public dynamic Get(string key)
        {
            if (!list.ContainsKey(key))
            {
                throw new ArgumentException(SavingLibrary.Properties.Resources.Exception_Key_Not_Found, key);
            }
            SaveObject objGet = list[key];
            // Each label matches one written by an Add or Edit method; null is returned only when
            // no case covers the label.
            switch (objGet.type)
            {
                case "int":
                    return Convert.ToInt32(objGet.value);
                case "bool":
                    return Convert.ToBoolean(objGet.value);
                case "string":
                    return objGet.value;
                case "DateTime":
                    return DateTime.Parse(objGet.value, null, DateTimeStyles.RoundtripKind);
                case "double":
                    return Convert.ToDouble(objGet.value);
                case "intArray":
                    // RemoveEmptyEntries lets an empty stored string become an empty array instead
                    // of failing on int.Parse of one empty piece.
                    return Array.ConvertAll(objGet.value.Split(new[] { "%£*" }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
                case "boolArray":
                    return Array.ConvertAll(objGet.value.Split(new[] { "%£*" }, StringSplitOptions.RemoveEmptyEntries), bool.Parse);
                case "stringArray":
                    return objGet.value.Split(new[] { "%£*" }, StringSplitOptions.None);
                case "DateTimeArray":
                    return Array.ConvertAll(objGet.value.Split(new[] { "%£*" }, StringSplitOptions.RemoveEmptyEntries), x => DateTime.Parse(x, null, DateTimeStyles.RoundtripKind));
                case "doubleArray":
                    return Array.ConvertAll(objGet.value.Split(new[] { "%£*" }, StringSplitOptions.RemoveEmptyEntries), double.Parse);
                case "stringDictionary":
                    string[] parts = objGet.value.Split(new[] { "%£*" }, StringSplitOptions.RemoveEmptyEntries);
                    // Each entry is split on every '=' and only the first two pieces are kept, so
                    // keys and values read back unchanged only when neither contains '=' or the
                    // separator.
                    return parts.Select(part => part.Split('='))
                               .ToDictionary(split => split[0], split => split[1]);
            }

            return null;
        }

        public void Save()
        {
            // The file is read afresh on each Save, so setting elements for keys this instance
            // never registered are left as they are.
            XDocument load = XDocument.Load(path);
            XElement config = load.Root;
            foreach (var dictItem in list)
            {
                // The key is searched among all descendants named setting, not only the root's
                // children, and only the first match is updated.
                XElement sett = config.Descendants("setting").FirstOrDefault(e => (string)e.Attribute("key") == dictItem.Key);
                if (sett == null)
                {
                    sett = new XElement("setting");
                    sett.SetAttributeValue("key", dictItem.Key);
                    // Only the text is written; the type label stays in memory, so on the next run
                    // Add must register the key again before Load can fill it.
                    sett.SetAttributeValue("value", dictItem.Value.value);
                    config.Add(sett);
                }
                else
                {
                    sett.SetAttributeValue("value", dictItem.Value.value);
                }
            }

            // Nothing reaches disk until this call, since Add and Edit change only the in-memory
            // entries.
            load.Save(path);
        }

        public void Load()
        {
            // Load must follow the Add calls for the keys it should fill; a key added afterwards
            // keeps its Add value.
            XDocument load = XDocument.Load(path);
            XElement config = load.Root;
            // Every direct child of the root must carry a "key" attribute; if it is missing, reading
            // .Value throws. A missing "value" attribute, as Save leaves for a null string, loads as null.
            foreach (XElement element in config.Elements())
            {
                // Keys in the file that were never added are skipped, and registered keys absent
                // from the file keep their current values.
                if (list.ContainsKey(element.Attribute("key").Value))
                {
                    LoadItem(element.Attribute("key").Value, (string)element.Attribute("value"));
                }
            }
        }
    }
}
