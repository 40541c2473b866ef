/*
 * Parses in two passes. ReadSections first turns the file into named sections of key/value
 * entries, with section names matched ignoring case. Parse then picks out the parts it needs. It
 * throws InfDocumentException if a required section is missing or empty, if CatalogFile is
 * missing, or if the first Manufacturer entry has no decoration. The catalog and driver-file paths
 * are joined to the INF's folder, and the target-OS string goes to the injected creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SetupCore.Interfaces;
using SetupCore.Interfaces.Inf;
using SetupCore.Interfaces.SystemApi;

namespace SetupCore.Inf
{
    /// <summary>
    /// Reads an INF: the catalog and driver version from [Version], the first decorated models
    /// section of [Manufacturer] (its TargetOSVersion and the hardware IDs of its models) and the
    /// files of [SourceDisksFiles], which sit beside the INF.
    /// </summary>
    public class InfParser : IInfParser
    {
        private readonly IFileSystem _fileSystem;
        private readonly Func<string, IInfTargetOsVersion> _targetOsVersionCreator;

        public InfParser(IFileSystem fileSystem, Func<string, IInfTargetOsVersion> targetOsVersionCreator)
        {
            _fileSystem = fileSystem;
            _targetOsVersionCreator = targetOsVersionCreator;
        }

        public IInfDocument Parse(string infFilePath)
        {
            var sections = ReadSections(infFilePath);
            var directory = _fileSystem.Path.GetDirectoryName(infFilePath);

            var version = Section(sections, "Version", infFilePath);
            // Value throws if CatalogFile is missing or empty.
            var catalog = Value(version, "CatalogFile", infFilePath);

            // "%Mfg% = Lanbero, NTamd64.10.0...19041": models section "Lanbero.NTamd64.10.0...19041".
            var manufacturer = Section(sections, "Manufacturer", infFilePath).First().Value.Split(',').Select(s => s.Trim()).ToArray();
            // Only the first [Manufacturer] entry is read, and only its first two fields are used;
            // other manufacturers and further decorations are ignored.
            if (manufacturer.Length < 2)
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InvalidInf, $"{infFilePath} names no TargetOSVersion for its models");
            }

            var models = Section(sections, manufacturer[0] + "." + manufacturer[1], infFilePath);

            return new InfDocument(infFilePath)
            {
                CatFile = _fileSystem.Path.Combine(directory, catalog),
                DriverVersion = version.Where(e => e.Key.Equals("DriverVer", StringComparison.OrdinalIgnoreCase)).Select(e => e.Value.Split(',').Last().Trim()).FirstOrDefault(),
                TargetOsVersion = _targetOsVersionCreator(manufacturer[1]),
                HardwareIds = models.SelectMany(m => m.Value.Split(',').Skip(1)).Select(id => id.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                DriverFiles = Section(sections, "SourceDisksFiles", infFilePath).Select(f => _fileSystem.Path.Combine(directory, f.Key)).ToList()
            };
        }

        private Dictionary<string, List<KeyValuePair<string, string>>> ReadSections(string infFilePath)
        {
            // Case-insensitive, so [version] and [Version] are the same section.
            var sections = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<string, string>> current = null;
            foreach (var rawLine in _fileSystem.File.ReadAllLines(infFilePath))
            {
                var line = StripComment(rawLine).Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    // A header seen twice appends to the existing list, so repeated sections
                    // merge.
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new List<KeyValuePair<string, string>>();
                        sections.Add(name, current);
                    }
                }
                else if (current != null)
                {
                    // Lines before the first header are dropped because current is still null. "a
                    // = b, c" gives key "a" and value "b, c", and a line with no '=' becomes the
                    // key with an empty value.
                    var separator = line.IndexOf('=');
                    current.Add(separator < 0
                        ? new KeyValuePair<string, string>(line, string.Empty)
                        : new KeyValuePair<string, string>(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
                }
            }

            return sections;
        }

        private static string StripComment(string line)
        {
            // Double quotes are tracked so a ';' inside a quoted string is kept, and the first
            // unquoted ';' starts a comment: 'a = "x;y" ; note' becomes 'a = "x;y" '.
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[i] == ';' && !quoted)
                {
                    return line.Substring(0, i);
                }
            }

            return line;
        }

        private static List<KeyValuePair<string, string>> Section(Dictionary<string, List<KeyValuePair<string, string>>> sections, string name, string infFilePath)
        {
            // An empty section counts as missing, so Parse can call First() on the result without
            // checking for an empty list.
            if (!sections.TryGetValue(name, out var section) || section.Count == 0)
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InvalidInf, $"{infFilePath} has no [{name}] section");
            }

            return section;
        }

        private static string Value(List<KeyValuePair<string, string>> section, string key, string infFilePath)
        {
            var entry = section.FirstOrDefault(e => e.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // A missing key gives a default pair with a null Value, which fails the same check as
            // an empty value.
            if (string.IsNullOrEmpty(entry.Value))
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InvalidInf, $"{infFilePath} has no {key}");
            }

            return entry.Value;
        }
    }
}
