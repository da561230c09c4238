/*
 * Keeps a mapping from rule GUID to description text in its own LiteDB file, RuleDescriptions.db.
 * The constructor prepares the State directory and deletes a leftover log file, then opens the
 * database. GetRuleDescriptions reads every stored document into a dictionary, and
 * AddRuleDescription updates the entry for a rule or inserts a new one. No dispatcher is involved:
 * the calls run on the caller's thread, and Dispose closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.RuleDescriptions
{
    public class RuleDescriptionsState : IRuleDescriptionsEnumerator, IDisposable
    {
        private LiteDatabase Database { get; }

        public RuleDescriptionsState()
        {
            var directoryPath = Path.Combine(Configuration.ConfigurationPath, "State");
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            // The log file is deleted before opening, and any failure to delete it is ignored.
            var logFilePath = Path.Combine(directoryPath, "RuleDescriptions-log.db");
            if (File.Exists(logFilePath))
            {
                try
                {
                    File.Delete(logFilePath);
                }
                catch
                {
                    // ignored
                }
            }
            Database = new LiteDbFile(Path.Combine(directoryPath, "RuleDescriptions.db"));
        }

        /// <summary>
        /// Duplicate RuleIds do not throw; the document read later overwrites the earlier one.
        /// Example: documents (R, "A") then (R, "B") give R → "B".
        /// </summary>
        public Dictionary<Guid, string> GetRuleDescriptions()
        {
            var ruleDescriptions = new Dictionary<Guid, string>();
            foreach (var ruleDescription in Database.GetCollection<RuleDescription>().FindAll())
            {
                if (ruleDescriptions.ContainsKey(ruleDescription.RuleId))
                {
                    ruleDescriptions[ruleDescription.RuleId] = ruleDescription.Description;
                    continue;
                }
                ruleDescriptions.Add(ruleDescription.RuleId, ruleDescription.Description);
            }
            return ruleDescriptions;
        }
        
        /// <summary>
        /// Only the first document matching ruleId is updated; other duplicates keep their old
        /// text. With no match, a new document is inserted and LiteDB assigns its Id.
        /// </summary>
        public void AddRuleDescription(Guid ruleId, string description)
        {
            var ruleDescription = Database.GetCollection<RuleDescription>()
                .FindOne(x => x.RuleId == ruleId);
            if (ruleDescription != null)
            {
                ruleDescription.Description = description;
                Database.GetCollection<RuleDescription>().Update(ruleDescription);
                return;
            }

            Database.GetCollection<RuleDescription>()
                .Insert(new RuleDescription { RuleId = ruleId, Description = description });
        }

        public void Dispose()
        {
            Database.Dispose();
        }
    }

    /// <summary>
    /// Stored document: Id is the LiteDB key, and RuleId is not enforced as unique.
    /// </summary>
    class RuleDescription
    {
        public int Id { get; set; }
        public Guid RuleId { get; set; }
        public string Description { get; set; }
    }
}
