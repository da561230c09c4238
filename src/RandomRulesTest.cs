/*
 * Builds a test rule set by randomly walking down folders from c:\, creating one copy rule for
 * each folder it steps into until numberOfRules rules exist. It then replaces the controller's
 * rule items with the single group that holds them. CreateRules is the entry point and creates the
 * group first. IterateFolder recurses and calls CreateRule for each folder it enters, and
 * CreateRule adds to that group and raises rulesCreated, which is the count IterateFolder checks
 * to stop.
 */
using FileJugglerCore.FileSystem;
using System;
using System.Collections.Generic;
using System.IO;

namespace FileJugglerCore
{
    public class RandomRulesTest
    {
        private RuleGroup containingGroup { get; set; }
        private Controller controller { get; set; }
        int numberOfRules { get; set; }
        /// <summary>
        /// Counts the rules added so far; IterateFolder stops walking once this reaches
        /// numberOfRules.
        /// </summary>
        int rulesCreated { get; set; }

        readonly Random random = new Random();

        public RandomRulesTest(Controller controller, int numberOfRules)
        {
            this.controller = controller;
            this.numberOfRules = numberOfRules;
        }

        public void CreateRules()
        {
            // The group has to exist before IterateFolder runs, because CreateRule adds each rule
            // to its Rules.
            containingGroup = new RuleGroup() { Description = numberOfRules.ToString() + " auto generated rules" };

            IterateFolder();

            // Clearing before adding means the generated group replaces every existing rule item.
            controller.RuleItems.Clear();
            controller.RuleItems.Add(containingGroup);
        }

        /// <summary>
        /// A null path means start again at c:\ without making a rule, so the drive root itself
        /// never gets one.
        /// </summary>
        void IterateFolder(string folderPath = null)
        {
            if (folderPath != null)
            {
                CreateRule(folderPath);
            }
            else
            {
                folderPath = @"c:\";
            }

            if (rulesCreated < numberOfRules)
            {
                List<string> folders = new List<string>();
                try
                {
                    // A folder that cannot be listed throws; the exception is swallowed and the
                    // empty list sends the walk back to c:\.
                    folders.AddRange(Directory.GetDirectories(folderPath));
                }
                catch { }



                // Walks backwards so RemoveAt does not shift the entries still to be checked.
                for (int i = folders.Count - 1; i >= 0; i--)
                {
                    string folderName = Path.GetFileName(folders[i]);
                    // Drops subfolders whose names begin with "$" and those that fail the
                    // HasWriteAccessToFolder check.
                    if (folderName.StartsWith("$") || !folders[i].HasWriteAccessToFolder())
                    {
                        folders.RemoveAt(i);
                    }
                }

                if (folders.Count > 0)
                {
                    // The upper bound of Random.Next is exclusive, so every folder can be picked.
                    string newFolderPath = folders[random.Next(0, folders.Count)];
                    IterateFolder(newFolderPath);
                }
                else
                {
                    // At a dead end the walk restarts from c:\; rulesCreated is kept, so the rules
                    // already made still count.
                    IterateFolder();
                }
            }
        }

        void CreateRule(string folderPath)
        {
            Console.WriteLine(folderPath);
            Rule rule = new Rule()
            {
                RuleId = Guid.NewGuid(),
                Description = "Auto Rule " + (rulesCreated + 1).ToString() + " " + folderPath,
                WatchDirectories = new List<Monitor.WatchDirectory>(),
                Condition = new Conditions.AllFiles(),
                Actions = new List<Actions.Action>()
            };

            // Only the folder itself is watched, not its subfolders.
            rule.WatchDirectories.Add(new Monitor.WatchDirectory()
            {
                Path = folderPath,
                WatchSubDirs = false
            });

            rule.Actions.Add(new Actions.CopyFile()
            {
                TargetDirectory = @"d:\FJTest\" + folderPath.Replace(Path.GetPathRoot(folderPath), ""),
                MaintainSubfolderStructure = true
            });

            containingGroup.Rules.Add(rule);

            rulesCreated++;
        }
    }
}
