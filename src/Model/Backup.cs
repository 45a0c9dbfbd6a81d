/*
 * Describes a backup file stored in the cloud, built from its storage key: CreateCloud splits the
 * key into path segments and reads the file name, the database and a timestamp embedded in the
 * name.
 */
using System;
using System.Text.RegularExpressions;

namespace Installer.Model
{
    public class Backup
    {
        public String FileName { get; set; }
        public String FullPath { get; set; }
        public DateTime Date { get; set; }
        public String Database { get; set; }

        /// <summary>
        /// Needs at least three '/'-separated segments: index 2 is taken as the database and the
        /// last segment as the file name.
        /// </summary>
        public static Backup CreateCloud(String awsKey)
        {
            var name = awsKey.Split('/');

            return new Backup()
            {
                FullPath = awsKey,
                FileName = name[name.Length - 1],
                Date = ExtractDateBackupFromFilename(name[name.Length - 1]),
                Database = name[2]
            };
        }

        private static DateTime ExtractDateBackupFromFilename(string filename)
        {
            // Matches a four-digit year and then five two-digit groups, with '-', '/', space or
            // '.' between each pair, so 'YYYY-MM-DD HH.mm.ss' matches but an underscore before the
            // hour does not.
            var regex = @"[0-9]{4}([\-/ \.])[0-9]{2}[\-/ \.][0-9]{2}([\-/ \.])[0-9]{2}([\-/ \.])[0-9]{2}([\-/ \.])[0-9]{2}";
            var digits = Regex.Matches(filename, regex);
            // A name with no timestamp yields DateTime.MinValue, while out-of-range parts such as
            // month 13 make the DateTime constructor throw.
            if (digits.Count == 0) return DateTime.MinValue;

            var parts = digits[0].Value.Split('-', '/', ' ', '.');
            
            return new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), int.Parse(parts[5]));
        }
    }
}
