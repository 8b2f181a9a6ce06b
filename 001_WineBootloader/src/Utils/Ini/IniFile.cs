/*
 * Reads, holds, edits and writes INI-style text as named sections of name/value settings, with
 * section and setting names matched without regard to case. Load feeds each line to ParseLine,
 * which carries the current section between calls by reference, so settings land under the last
 * header seen, or under "general" before any header. The typed TryGetSetting and SetSetting
 * overloads all convert through the string overloads, and SetSetting with a null string removes
 * the setting. Save writes only sections that hold settings, so comments, blank lines and empty
 * sections are lost on a round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using JetBrains.Annotations;

namespace WineBootloader.Utils.Ini
{
    public class IniFile : IEquatable<IniFile>
    {
        /// <summary>
        /// Ordinal, case-insensitive comparer used for the section dictionary, for every section's
        /// setting dictionary and for Equals and GetHashCode, so "Audio" and "AUDIO" name the same
        /// section.
        /// </summary>
        internal static readonly StringComparer StringComparer = StringComparer.OrdinalIgnoreCase;
        public const string DefaultSection = "general";
        public const char Comment = ';';
        public const char Separator = '=';

        /// <summary>
        /// Keyed by section name; each IniSection also keeps the name as first spelled, which Save
        /// writes in the header.
        /// </summary>
        private readonly Dictionary<string, IniSection> m_sections;

        [NotNull, Pure]
        public static IniFile CreateFrom([NotNull] string path)
        {
            var file = new IniFile();
            file.Load(path);
            return file;
        }

        [NotNull, Pure]
        public static IniFile CreateFrom([NotNull] StreamReader reader)
        {
            var file = new IniFile();
            file.Load(reader);
            return file;
        }

        public IniFile()
        {
            m_sections = new Dictionary<string, IniSection>(StringComparer);
        }

        private IniFile([NotNull] IniFile cloneFrom)
        {
            // Each section and setting is copied, so changing the clone leaves the original as it
            // is.
            m_sections = new Dictionary<string, IniSection>(StringComparer);
            foreach (var section in cloneFrom.m_sections)
            {
                var sectionCopy = new IniSection(section.Value.Name, StringComparer);
                foreach (var setting in section.Value)
                    sectionCopy.Add(setting.Key, new IniSetting(setting.Value.Name, setting.Value.Value));
                m_sections.Add(section.Key, sectionCopy);
            }
        }

        [NotNull, Pure]
        public IniFile Clone()
        {
            return new IniFile(this);
        }

        /// <summary>
        /// Replaces the content with newIniFile's sections, but unlike Clone the IniSection objects
        /// are added as they are, so both files then hold the same section and setting instances.
        /// </summary>
        public void CopyFrom([NotNull] IniFile newIniFile)
        {
            m_sections.Clear();
            foreach (var section in newIniFile.m_sections)
            {
                m_sections.Add(section.Key, section.Value);
            }
        }

        public void Load([NotNull] string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            using (var reader = new StreamReader(path))
            {
                Load(reader);
            }
        }

        public void Load([NotNull] StreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Clearing first makes a reload replace the content instead of merging into it.
            Clear();

            // Null until the first header with a non-empty name; ParseLine updates it through ref,
            // so a header changes where all following settings go.
            IniSection section = null;
            while (true)
            {
                var line = reader.ReadLine();
                if (line == null)
                    break;

                ParseLine(line, ref section);
            }
        }

        private void ParseLine(string line, ref IniSection section)
        {
            //strip any comments
            var commentIdx = line.IndexOf(Comment);
            // The cut happens at the first ';' anywhere, even inside a value: "path=C:\a;b ; note"
            // keeps only "path=C:\a". Trailing whitespace is trimmed only when a comment was cut.
            if (commentIdx >= 0)
                line = line.Substring(0, commentIdx)
                    .TrimEnd();

            //skip all empty lines
            var valueStartIdx = 0;
            // Finds the first non-whitespace character; lines that are blank or held only a
            // comment stop here.
            while (valueStartIdx < line.Length && char.IsWhiteSpace(line[valueStartIdx]))
                valueStartIdx++;
            if (valueStartIdx >= line.Length)
                return;

            if (line[valueStartIdx] == '[')
            {
                valueStartIdx++;
                // A header may lack its closing bracket, in which case the rest of the line is the
                // name, so "[Audio" opens section "Audio"; text after ']' is ignored.
                var sectionNameEndIdx = line.IndexOf(']', valueStartIdx);
                if (sectionNameEndIdx == -1)
                    sectionNameEndIdx = line.Length;

                var sectionName = line.Substring(valueStartIdx, sectionNameEndIdx - valueStartIdx)
                    .Trim();

                // An empty name such as "[]" leaves the current section unchanged; a repeated
                // header finds the existing section through the out parameter, so two "[Audio]"
                // blocks merge into one section.
                if (sectionName.Length > 0 && !m_sections.TryGetValue(sectionName, out section))
                {
                    section = new IniSection(sectionName, StringComparer);
                    m_sections.Add(section.Name, section);
                }
            }
            else
            {
                string name;
                string value;
                // Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c".
                var separatorIdx = line.IndexOf(Separator, valueStartIdx);
                if (separatorIdx == -1)
                {
                    // Without '=', the whole trimmed line becomes a name with an empty value, so a
                    // bare "fullscreen" line stores fullscreen="".
                    name = line.Trim();
                    value = string.Empty;
                }
                else
                {
                    name = line.Substring(valueStartIdx, separatorIdx - valueStartIdx)
                        .Trim();
                    // The value is not trimmed: "key = value" stores " value" with its leading
                    // space, which Save writes back as "key= value".
                    value = line.Substring(separatorIdx + 1);
                }

                if (name.Length > 0)
                {
                    // Settings before any header go to "general"; section is only null before any
                    // named header was read, and Load cleared the dictionary, so this Add meets no
                    // existing key.
                    if (section == null)
                    {
                        section = new IniSection(DefaultSection, StringComparer);
                        m_sections.Add(section.Name, section);
                    }

                    IniSetting setting;
                    // A repeated name overwrites the earlier value in place and keeps the spelling
                    // first seen, so "Rate=1" then "RATE=2" saves as "Rate=2".
                    if (section.TryGetValue(name, out setting))
                    {
                        setting.Value = value;
                    }
                    else
                    {
                        setting = new IniSetting(name, value);
                        section.Add(name, setting);
                    }
                }
            }
        }

        public void Save([NotNull] string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // false overwrites an existing file instead of appending to it.
            using (var writer = new StreamWriter(path, false))
            {
                Save(writer);
            }
        }

        public void Save([NotNull] StreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The blank line goes before every written section but the first, so the output has no
            // leading or trailing blank line.
            var firstWrite = true;
            foreach (var section in m_sections.Values)
            {
                // Empty sections, such as a bare header from a loaded file or one emptied by
                // RemoveSetting, are left out and so are gone after Save and a reload.
                if (section.Count > 0)
                {
                    if (firstWrite)
                        firstWrite = false;
                    else
                        writer.WriteLine();

                    writer.WriteLine("[" + section.Name + "]");
                    foreach (var setting in section.Values)
                    {
                        // Written as name=value with no padding or escaping, so a value holding
                        // ';' is cut there when the file is loaded again.
                        writer.WriteLine(string.Format("{0}{1}{2}", setting.Name, Separator, setting.Value));
                    }
                }
            }
        }

        //--- Retrieving -----------------------------------------------------
        [Pure]
        public bool TryGetSetting([NotNull] string section, [NotNull] string setting, out string value)
        {
            if (section == null)
                throw new ArgumentNullException("section");
            if (setting == null)
                throw new ArgumentNullException("setting");

            // The string out value is empty on every false return.
            value = string.Empty;

            IniSection sec;
            if (!m_sections.TryGetValue(section, out sec))
                return false;

            IniSetting set;
            if (!sec.TryGetValue(setting, out set))
                return false;

            value = set.Value;
            return true;
        }

        [Pure]
        public bool TryGetSetting([NotNull] string section, [NotNull] string setting, out int value)
        {
            string rawValue;
            if (!TryGetSetting(section, setting, out rawValue))
            {
                value = 0;
                return false;
            }

            // Uses the current culture and default integer style, which allows surrounding
            // whitespace, so "key= 42" reads as 42; text that does not parse gives 0 and false
            // even though the setting exists.
            return int.TryParse(rawValue, out value);
        }

        [Pure]
        public bool TryGetSetting([NotNull] string section, [NotNull] string setting, out double value)
        {
            string rawValue;
            if (!TryGetSetting(section, setting, out rawValue))
            {
                value = 0.0;
                return false;
            }

            // Invariant culture with thousands separators allowed: "1,234.5" reads as 1234.5
            // whatever the machine's locale, matching the invariant text SetSetting(double)
            // writes.
            return double.TryParse(rawValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        [Pure]
        public bool TryGetSetting([NotNull] string section, [NotNull] string setting, out bool value)
        {
            string rawValue;
            if (!TryGetSetting(section, setting, out rawValue))
            {
                value = false;
                return false;
            }

            // As with the other typed overloads, false comes both from a missing setting and from
            // text the parser rejects.
            return BoolParser.TryParse(rawValue, out value);
        }

        [NotNull, Pure]
        public IEnumerable<string> GetSectionNames()
        {
            // Returns the dictionary's live key view, empty sections included; changing sections
            // while enumerating it throws.
            return m_sections.Keys;
        }

        [NotNull, Pure]
        public IEnumerable<IniSetting> GetSettings([NotNull] string section)
        {
            if (section == null)
                throw new ArgumentNullException("section");

            IniSection sec;
            if (!m_sections.TryGetValue(section, out sec))
                return Enumerable.Empty<IniSetting>();

            // Returns the section's live value collection rather than a copy; an unknown section
            // gives an empty sequence, not null.
            return sec.Values;
        }

        //--- Editing --------------------------------------------------------
        public void SetSetting([NotNull] string section, [NotNull] string setting, string value)
        {
            if (section == null)
                throw new ArgumentNullException("section");
            if (setting == null)
                throw new ArgumentNullException("setting");

            // A null value deletes the setting; its section stays even if it becomes empty.
            if (value == null)
                RemoveSetting(section, setting);
            else
            {
                IniSection sec;
                // A missing section is created with the spelling given here.
                if (!m_sections.TryGetValue(section, out sec))
                {
                    sec = new IniSection(section, StringComparer);
                    m_sections.Add(sec.Name, sec);
                }

                IniSetting set;
                if (!sec.TryGetValue(setting, out set))
                {
                    set = new IniSetting(setting, value);
                    sec.Add(set.Name, set);
                }
                // An existing setting keeps its original name spelling; only the value changes.
                set.Value = value;
            }
        }

        public void SetSetting([NotNull] string section, [NotNull] string setting, int value)
        {
            // Written in the current culture, the same culture the int TryGetSetting parses with.
            SetSetting(section, setting, value.ToString());
        }

        public void SetSetting([NotNull] string section, [NotNull] string setting, double value)
        {
            // Invariant culture keeps the decimal point as '.', so 0.5 is written "0.5" even where
            // the locale uses a comma.
            SetSetting(section, setting, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting([NotNull] string section, [NotNull] string setting, bool value)
        {
            SetSetting(section, setting, BoolParser.ToString(value));
        }

        public void RemoveSection([NotNull] string section)
        {
            // An unknown name is ignored; Dictionary.Remove throws ArgumentNullException for a
            // null key.
            m_sections.Remove(section);
        }

        public void RemoveSetting([NotNull] string section, [NotNull] string setting)
        {
            if (section == null)
                throw new ArgumentNullException("section");
            if (setting == null)
                throw new ArgumentNullException("setting");

            IniSection sec;
            if (!m_sections.TryGetValue(section, out sec))
                return; // no section => no setting ;)

            // An unknown setting name is ignored, and the section stays even when it becomes
            // empty.
            sec.Remove(setting);
        }

        public void Clear()
        {
            m_sections.Clear();
        }

        /// <summary>
        /// Settings are compared by their IniSetting.ToString text, so setting names count case
        /// while section names do not: "Rate=1" and "rate=1" under the same section make two files
        /// unequal.
        /// </summary>
        public bool Equals([CanBeNull] IniFile other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // The sections are compared in insertion order by their names and settings, so a clone
            // equals its original until either is changed.
            return m_sections.Keys.SequenceEqual(other.m_sections.Keys, StringComparer) &&
                   m_sections.Values.Zip(other.m_sections.Values, (a, b) => a.Values.Select(s => s.ToString()).SequenceEqual(b.Values.Select(s => s.ToString()))).All(same => same);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // IniFile here.
            if (obj.GetType() != GetType())
                return false;

            return Equals((IniFile) obj);
        }

        /// <summary>
        /// Files with the same section names in the same order but different settings share a hash,
        /// and Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the section names, so files that Equals reports as equal hash alike.
            return m_sections.Keys.Aggregate(0, (hash, name) => hash * 31 + StringComparer.GetHashCode(name));
        }
    }

    /// <summary>
    /// Setting dictionary for one section, keyed by setting name with the comparer it is given;
    /// Name holds the header text Save writes.
    /// </summary>
    class IniSection : Dictionary<string, IniSetting>
    {
        public IniSection(string name, StringComparer comparer)
            : base(comparer)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Name is settable, but changing it does not rekey the section dictionary, so lookups still
    /// use the key the setting was added under.
    /// </summary>
    public class IniSetting
    {
        public IniSetting(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // Uses "=" as Separator does; IniFile.Equals compares settings through this text.
            return Name + "=" + Value;
        }
    }
}
