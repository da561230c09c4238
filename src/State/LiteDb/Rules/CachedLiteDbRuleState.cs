/*
 * Wraps a per-rule LiteDbRuleState, which is opened in the constructor, and caches two yes/no
 * lookups in concurrent dictionaries. Each write of the matching kind goes to the store first and
 * then empties the whole matching cache, so the next lookup asks the store again. Counts, byte
 * totals and multipart-archive checks go straight to the store without caching. Dispose closes the
 * store.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace FileJugglerCore.State.LiteDb.Rules
{
    /// <summary>
    /// A rule's state over its LiteDbRuleState. The answers to "was this file processed" and "was
    /// it evaluated false" are kept in memory per path and modified time until a record of that
    /// kind is added or cleared.
    /// </summary>
    public class CachedLiteDbRuleState : IDisposable
    {
        private readonly LiteDbRuleState state;
        private readonly ConcurrentDictionary<string, bool> processedAnswers = new();
        private readonly ConcurrentDictionary<string, bool> evaluatedFalseAnswers = new();

        public CachedLiteDbRuleState(Guid ruleId)
        {
            state = new LiteDbRuleState(ruleId);
        }

        public bool ShouldIgnoreFile(RuleFileInformation fileInformation)
        {
            // Under contention GetOrAdd may call the store more than once for a key, but only one
            // answer is kept.
            return processedAnswers.GetOrAdd(AnswerKey(fileInformation), _ => state.ShouldIgnoreFile(fileInformation));
        }

        public bool FileHasBeenEvaluatedFalse(RuleFileInformation fileInformation)
        {
            return evaluatedFalseAnswers.GetOrAdd(AnswerKey(fileInformation), _ => state.FileHasBeenEvaluatedFalse(fileInformation));
        }

        private static string AnswerKey(RuleFileInformation fileInformation)
        {
            // A moved file keeps its key because the key uses the path from before any move. A
            // file edited after being answered gets new ticks, and so a new key that is looked up
            // afresh.
            return fileInformation.OriginalFullName + "|" + fileInformation.Modified.Ticks;
        }

        public void AddProcessedFile(string path, long bytes, DateTime created, DateTime modified)
        {
            state.AddProcessedIgnoreFile(path, bytes, created, modified);
            // The whole cache is emptied rather than one key, because the path and times passed
            // here are not in the key's form.
            processedAnswers.Clear();
        }

        public void AddResultFile(string path, DateTime modified)
        {
            state.AddResultIgnoreFile(path, modified);
            // A result record also resets the processed answers; the evaluated-false answers are
            // left alone.
            processedAnswers.Clear();
        }

        public void AddEvaluatedFile(string path, DateTime created, DateTime modified)
        {
            state.AddEvaluatedIgnoreFile(path, created, modified);
            evaluatedFalseAnswers.Clear();
        }

        public void ClearEvaluatedFiles()
        {
            state.ClearEvaluatedIgnoreFiles();
            // The store is cleared before the cache; the other order would let a lookup in between
            // cache the old true answer again.
            evaluatedFalseAnswers.Clear();
        }

        public int ProcessedFileCount()
        {
            return state.ProcessedIgnoreFileCount();
        }

        public long ProcessedFilesBytes()
        {
            return state.ProcessedFilesBytes();
        }

        public bool IsMultipartArchiveExtracted(FileInfo firstArchivePart)
        {
            // Keyed by the first part's full path and last write time, and not cached.
            return state.MultipartArchiveExtracted(firstArchivePart.FullName, firstArchivePart.LastWriteTime);
        }

        public void AddProcessedMultipartArchive(FileInfo firstArchivePart)
        {
            state.AddExtractedMultipartArchive(firstArchivePart.FullName, firstArchivePart.LastWriteTime);
        }

        public void Dispose()
        {
            state.Dispose();
        }
    }
}
