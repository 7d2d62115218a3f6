using System;
using System.Collections.Generic;
using System.IO;

namespace Fart
{
    /// <summary>
    /// The best scores, highest first, each with the gamertag that made it.
    /// </summary>
    public class HiscoreTable
    {
        public const int MAX_ENTRIES = 10;

        public List<KeyValuePair<string, int>> Entries = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// A score equal to one already there goes below it; the lowest drops off a full table.
        /// </summary>
        public void Add(string gamertag, int score)
        {
            int i = 0;
            while (i < Entries.Count && Entries[i].Value >= score)
            {
                i++;
            }

            Entries.Insert(i, new KeyValuePair<string, int>(gamertag, score));
            if (Entries.Count > MAX_ENTRIES)
            {
                Entries.RemoveAt(MAX_ENTRIES);
            }
        }

        /// <summary>
        /// One entry a line: the score, a tab, then the gamertag.
        /// </summary>
        public void Load(Stream stream)
        {
            Entries.Clear();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int tab = line.IndexOf('\t');
                    Add(line.Substring(tab + 1), Convert.ToInt32(line.Substring(0, tab)));
                }
            }
        }

        public void Save(Stream stream)
        {
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (KeyValuePair<string, int> entry in Entries)
                {
                    writer.WriteLine(entry.Value + "\t" + entry.Key);
                }
            }
        }
    }
}
